/*
 * Pins an agent to the position it had when Start ran, and keeps a static registry of enabled
 * instances that other code can query for free floor space. Each LateUpdate writes the anchor back
 * into the NavMeshAgent's simulated position, the transform and the rigidbody until the agent's
 * health reports death, then disables the component. GetClearance, IsFree and FindFreePosition
 * read the registry to measure horizontal gaps to other locked agents on roughly the same floor,
 * and search rings of NavMesh points for a spot that overlaps none of them.
 */
using System.Collections.Generic;
using AI.Agents;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityEngine.AI;

public class PPRHD_AI_PositionLock : MonoBehaviour
{
    private const float SAME_FLOOR_HEIGHT = 2f; 
    private const float NAVMESH_SAMPLE_DISTANCE = 2f;
    private const int FREE_SPOT_RINGS = 3;
    private const int MIN_POINTS_PER_RING = 8;

    /// <summary>
    /// Filled by OnEnable and emptied by OnDisable, so disabled instances are never counted.
    /// </summary>
    private static readonly List<PPRHD_AI_PositionLock> _alive = new List<PPRHD_AI_PositionLock>();
    
    private NavMeshAgent _navMeshAgent;
    private Rigidbody _rigidbody;
    private IAgent _agent;
    private float _radius;
    private Vector3 _anchor;
    private bool _hasAnchor;
    
    private void Awake()
    {
        _navMeshAgent = GetComponent<NavMeshAgent>();
        _rigidbody = GetComponent<Rigidbody>();
        _agent = GetComponent<IAgent>();
        // Computed once here, so later scale or agent radius changes are not picked up.
        _radius = GetRadius();
    }

    private void OnEnable()
    {
        _alive.Add(this);
    }

    private void OnDisable()
    {
        _alive.Remove(this);
    }

    private void Start()
    {
        Anchor();
    }

    public float GetRadius()
    {
        var agent = _navMeshAgent ? _navMeshAgent : GetComponent<NavMeshAgent>();
        if (!agent) return 1f;

        var scale = transform.lossyScale;
        // The Y scale is ignored: agent radius 0.5 with lossyScale (2, 1, 3) gives 1.5.
        return agent.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.z));
    }
    
    public void Anchor()
    {
        _anchor = transform.position;
        _hasAnchor = true;
        
        if (_navMeshAgent)
        {
            // In Unity, priority 0 is the most important, so other agents steer around this one,
            // and with updatePosition off the agent no longer moves the transform.
            _navMeshAgent.avoidancePriority = 0;
            _navMeshAgent.updatePosition = false;
        }
    }

    private bool IsDead => _agent != null && _agent.Health && _agent.Health.IsDead;

    private void LateUpdate()
    {
        // Nothing is locked until Anchor has run.
        if (!_hasAnchor) return;

        if (IsDead)
        {
            enabled = false;
            return;
        }

        if (_navMeshAgent && _navMeshAgent.enabled && _navMeshAgent.isOnNavMesh)
        {
            // Keeps the agent's internal simulation at the anchor so it does not drift away from
            // the transform.
            _navMeshAgent.nextPosition = _anchor;
        }

        // Offsets under 1 cm (0.01 squared is 0.0001) are left alone.
        if ((transform.position - _anchor).sqrMagnitude < 0.0001f) 
            return;

        transform.position = _anchor;

        if (_rigidbody)
        {
            // Velocities are cleared only on non-kinematic bodies, but the body position is set
            // either way.
            if (!_rigidbody.isKinematic)
            {
                _rigidbody.linearVelocity = Vector3.zero;
                _rigidbody.angularVelocity = Vector3.zero;
            }
            _rigidbody.position = _anchor;
        }
    }

    // свободное пространство до ближайшего другого агента: >= 0 значит свободно
    public static float GetClearance(Vector3 position, float radius)
    {
        var clearance = float.PositiveInfinity;
        
        for (var i = _alive.Count - 1; i >= 0; i--)
        {
            var other = _alive[i];
            
            if (!other || other.IsDead) continue;

            var delta = other.transform.position - position;
            
            // Agents more than 2 units above or below are treated as on another floor and ignored.
            if (Mathf.Abs(delta.y) > SAME_FLOOR_HEIGHT) 
                continue;

            delta.y = 0f;
            
            // Gap between the two circles: a distance of 3 with radii 1 and 1.5 leaves 0.5, and a
            // negative value means overlap; with nobody nearby the result stays at positive
            // infinity.
            clearance = Mathf.Min(clearance, delta.magnitude - radius - other._radius);
        }

        return clearance;
    }

    public static bool IsFree(Vector3 position, float radius) => GetClearance(position, radius) >= 0f;
    
    public static Vector3 FindFreePosition(Vector3 origin, float radius)
    {
        // если исходная точка свободна то возвращаем сразу
        var clearance = GetClearance(origin, radius);
        if (clearance >= 0f || radius <= 0f)
            return origin;

        // If the origin is not near the NavMesh, it is returned unchanged even when occupied.
        if (!NavMesh.SamplePosition(origin, out var navHit, NAVMESH_SAMPLE_DISTANCE, NavMesh.AllAreas))
            return origin;


        // сохраняем высоту исходной точки чтобы агент не упал на другой этаж
        var heightOffset = origin.y - navHit.position.y;
        var best = origin;
        // A random start angle changes which direction is tried first on each call.
        var randomAngle = Random.value * 360f;

        for (var ring = 1; ring <= FREE_SPOT_RINGS; ring++)
        {
            var distance = radius * ring;
            // Rings lie at 1, 2 and 3 radii with max(8, ceil(2π·ring)) points, so 8, 13 and 19
            // points.
            var points = Mathf.Max(MIN_POINTS_PER_RING, Mathf.CeilToInt(Mathf.PI * 2f * ring));
            
            for (var i = 0; i < points; i++)
            {
                var angle = randomAngle + 360f * i / points;
                var rayEnd = navHit.position + Quaternion.Euler(0f, angle, 0f) * Vector3.forward * distance;

                // NavMesh.Raycast returns true when a NavMesh edge blocks the way, so points past
                // an edge are skipped.
                if (NavMesh.Raycast(navHit.position, rayEnd, out _, NavMesh.AllAreas))
                    continue;

                if (!NavMesh.SamplePosition(rayEnd, out var candidateHit, NAVMESH_SAMPLE_DISTANCE, NavMesh.AllAreas))
                    continue;

                var candidate = candidateHit.position + Vector3.up * heightOffset;
                var candidateClearance = GetClearance(candidate, radius);

                if (candidateClearance >= 0f)
                {
                    return candidate;
                }

                // Otherwise the point with the largest clearance is kept, and the origin is
                // returned if no point improves on it.
                if (candidateClearance <= clearance) 
                    continue;

                // сохраняем лучшую точку обратный вариант
                clearance = candidateClearance;
                best = candidate;
            }
        }

        return best;
    }
}
