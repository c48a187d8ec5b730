/*
 * Melee attack that, after each attack action that passes the cancel and wall checks, dashes the
 * agent over several frames along flat ground toward its target with NavMeshAgent.Move. The dash
 * length is the flat distance to the target minus a stop distance, clipped where a navmesh raycast
 * stops and where a sphere cast meets other mobs. DashForceMp sets both speed and time limit, and
 * each frame re-checks for mobs so the dash ends early when blocked. IsTriggered asks the token
 * bank for a token and OnExit returns it.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

public class AttackStateZombie : MeleeAttackState
{
    private const float MIN_DASH_DISTANCE = 0.5f;
    private const float MOB_GAP = 0.1f;
    private const float MOB_CAST_HEIGHT = 1f;
    private const float MIN_STOP_DISTANCE = 1f;
    
    /// <summary>
    /// One static buffer shared by every instance; hits beyond 32 are not reported.
    /// </summary>
    private static readonly RaycastHit[] MobHits = new RaycastHit[32];
    /// <summary>
    /// Looked up on first use; 0 means not fetched yet.
    /// </summary>
    private static int _mobMask;

    [Header("AttackZombie")]
    public float AttackDistance = 10f;

    public float DashForceMp = 2f;
    public float DashForceTime;
    private bool isDashing;
    private Vector3 _dashDirection;
    private float _dashDistance;
    private float _dashTravelled;
    private float _dashSpeed;
    private float _dashDuration;
    private float _dashTime;

    public override void AttackAction()
    {
        if (AttackActionCancelCheck())
            return;

        if (IsTargetBehindWall())
            return;

        base.AttackAction();
        StartDash();
    }

    protected override float MeleeAttackRadius()
    {
        return AttackDistance;
    }

    private void StartDash()
    {
        // Ends any dash still running before computing a new one.
        StopDashing();

        NavMeshAgent navMeshAgent = PathController.NavMeshAgent;
        if (DashForceMp <= 0f || !navMeshAgent || !navMeshAgent.isActiveAndEnabled || !navMeshAgent.isOnNavMesh)
        {
            return;
        }

        Vector3 start = navMeshAgent.nextPosition;
        Vector3 direction = Agent.transform.forward;
        // Without a target the destination is one unit ahead, so the distance minus the stop
        // distance (at least 1) is at most 0 and no dash starts.
        Vector3 desiredDestination = start + direction;

        if (Agent.TargetTransform)
        {
            desiredDestination = Agent.TargetTransform.position;
            direction = desiredDestination - start;
        }

        // Works in the horizontal plane only; a target straight above or below gives a near-zero
        // direction and no dash.
        direction.y = 0f;
        if (direction.sqrMagnitude < 0.0001f)
            return;

        direction.Normalize();

        // Example: target 6 units away, AttackOffset.x 1.5, so stop distance 1.5 and dash length
        // 4.5.
        float distance = FlatDistance(start, desiredDestination) - DashStopDistance();
        if (distance < MIN_DASH_DISTANCE)
            return;

        // Clips the dash to where the navmesh ray stops, measured flat.
        NavMesh.Raycast(start, start + direction * distance, out var navHit, navMeshAgent.areaMask);
        distance = Mathf.Min(distance, FlatDistance(start, navHit.position));

        distance = FreeDistanceToMobs(start, direction, distance);
        if (distance < MIN_DASH_DISTANCE)
            return;

        _dashDirection = direction;
        _dashDistance = distance;
        // Speed × duration equals the distance, e.g. 4.5 units with DashForceMp 2 gives 9 units/s
        // over 0.5 s. A smaller DashForceTime cuts the duration and so ends the dash short.
        _dashSpeed = distance * DashForceMp;
        _dashDuration = 1f / DashForceMp;
        if (DashForceTime > 0f)
            _dashDuration = Mathf.Min(_dashDuration, DashForceTime);

        _dashTravelled = 0f;
        _dashTime = 0f;
        // Clears the path and velocity so the agent's own steering does not move it during the
        // manual dash.
        navMeshAgent.ResetPath();
        navMeshAgent.velocity = Vector3.zero;
        isDashing = true;
    }

    public override void OnExit()
    {
        StopDashing();
        base.OnExit();
        PPRHD_TokenBank.Instance.ReturnToken(Agent.TokenBankUser, TokenType);
    }

    public override void OnAgentDied()
    {
        // Only the flag is cleared on death; the navmesh agent is left untouched.
        isDashing = false;
        base.OnAgentDied();
    }
    
    public override void OnUpdate(float deltaTime)
    {
        base.OnUpdate(deltaTime);

        if (isDashing)
            UpdateDash(deltaTime);
    }

    private void UpdateDash(float deltaTime)
    {
        NavMeshAgent navMeshAgent = PathController.NavMeshAgent;
        if (!navMeshAgent || !navMeshAgent.isActiveAndEnabled || !navMeshAgent.isOnNavMesh)
        {
            isDashing = false;
            return;
        }

        // Drops any path set while dashing so it does not combine with the manual moves.
        if (navMeshAgent.hasPath || navMeshAgent.pathPending)
            navMeshAgent.ResetPath();

        _dashTime += deltaTime;

        // One frame's step without overshooting, e.g. 9 × 0.02 = 0.18, or less near the end.
        float moveDistance = Mathf.Min(_dashSpeed * deltaTime, _dashDistance - _dashTravelled);
        // Probes MOB_GAP further than the step; if the free distance is shorter, the step is cut
        // and the dash ends after this move.
        float free = FreeDistanceToMobs(navMeshAgent.nextPosition, _dashDirection, moveDistance + MOB_GAP);
        bool blocked = free < moveDistance;
        
        if (free < moveDistance)
            moveDistance = free;

        if (moveDistance > 0f)
            navMeshAgent.Move(_dashDirection * moveDistance);

        _dashTravelled += moveDistance;

        // The 0.001 tolerance absorbs float error in the travelled sum.
        if (blocked || _dashTravelled >= _dashDistance - 0.001f || _dashTime >= _dashDuration)
            StopDashing();
    }

    private void StopDashing()
    {
        if (!isDashing)
            return;

        isDashing = false;

        NavMeshAgent navMeshAgent = PathController?.NavMeshAgent;
        if (navMeshAgent && navMeshAgent.isActiveAndEnabled && navMeshAgent.isOnNavMesh)
            navMeshAgent.ResetPath();
    }

    private float FreeDistanceToMobs(Vector3 from, Vector3 direction, float distance)
    {
        if (_mobMask == 0)
            _mobMask = LayerMask.GetMask("MELDEVO_AI");

        float radius = Agent.BodyRadius;
        // Cast starts one unit above the navmesh position with the agent's body radius.
        Vector3 origin = from + Vector3.up * MOB_CAST_HEIGHT;
        int hitCount = Physics.SphereCastNonAlloc(
            origin,
            radius,
            direction,
            MobHits,
            distance,
            _mobMask,
            QueryTriggerInteraction.Ignore);

        float limit = distance;
        for (int i = 0; i < hitCount; i++)
        {
            RaycastHit hit = MobHits[i];
            // Skips the agent's own colliders.
            if (hit.collider.transform.IsChildOf(Agent.transform))
                continue;

            // Overlapping mobs report a zero distance. Treat a touching mob
            // as blocking only when it is ahead of the dash.
            if (hit.distance <= 0f)
            {
                Vector3 toHit = hit.collider.bounds.center - origin;
                toHit.y = 0f;

                float alongDash = Vector3.Dot(toHit, direction);
                if (alongDash <= 0f)
                    continue;

                // A touching mob blocks only if it lies ahead and within one body radius of the
                // dash line.
                float lateralDistance = (toHit - direction * alongDash).magnitude;
                if (lateralDistance > radius)
                    continue;
            }

            // Stops MOB_GAP short of a hit; a negative result is clamped to 0 on return.
            limit = Mathf.Min(limit, hit.distance - MOB_GAP);
        }

        return Mathf.Max(0f, limit);
    }

    private float DashStopDistance()
    {
        // Never less than one unit.
        return Mathf.Max(AttackOffset.x, MIN_STOP_DISTANCE);
    }

    private static float FlatDistance(Vector3 a, Vector3 b)
    {
        a.y = 0f;
        b.y = 0f;
        return Vector3.Distance(a, b);
    }

    public override bool IsTriggered()
    {
        // Needs a target override or a player who is really grounded.
        bool triggered = base.IsTriggered() &&
                         (Agent.HasTargetOverride || Player.IsRealGrounded);
        // A token is requested only for a targeted, token-using agent without override; failing to
        // get one cancels the trigger.
        if (triggered && Agent.TargetTransform && needToken && !Agent.HasTargetOverride)
            triggered = PPRHD_TokenBank.Instance.AskForToken(Agent.TokenBankUser, TokenType);
        return triggered;
    }
}
