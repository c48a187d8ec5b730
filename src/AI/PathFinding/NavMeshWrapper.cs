/*
 * Adapts a Unity NavMeshAgent to IPathController. Most members read or write the agent's matching
 * property directly, and a few are setters only. It also adds NavMesh helpers: one snaps a point
 * onto the mesh, one computes a path when the agent is able to, and one tests whether a point is
 * fully reachable. TrySamplePositionPath feeds the result of the snapping step into the
 * reachability test.
 */
using UnityEngine;
using UnityEngine.AI;

namespace AI.PathFinding
{
    public class NavMeshWrapper : IPathController
    {
        private readonly NavMeshAgent _navMeshAgent;
        public NavMeshWrapper(NavMeshAgent navMeshAgent)
        {
            _navMeshAgent = navMeshAgent;
        }

        public int AreaMask
        {
            set => _navMeshAgent.areaMask = value;
        }

        public bool UpdateRotation
        {
            set => _navMeshAgent.updateRotation = value;
        }

        public bool Enabled
        {
            get => _navMeshAgent.enabled;
            set => _navMeshAgent.enabled = value;
        }

        public Vector3 Destination
        {
            get => _navMeshAgent.destination;
            set => _navMeshAgent.destination = value;
        }

        public bool IsOnNavMesh => _navMeshAgent.isOnNavMesh;

        public float Speed
        {
            get => _navMeshAgent.speed;
            set => _navMeshAgent.speed = value;
        }

        public Vector3 Velocity => _navMeshAgent.velocity;

        public bool AutoTraverseOffMeshLink
        {
            set => _navMeshAgent.autoTraverseOffMeshLink = value;
        }

        public bool IsOnOffMeshLink => _navMeshAgent.isOnOffMeshLink;
        public OffMeshLinkData CurrentOffMeshLinkData => _navMeshAgent.currentOffMeshLinkData;
        public float Height => _navMeshAgent.height;

        public void Warp(Vector3 position)
        {
            _navMeshAgent.Warp(position);
        }

        /// <summary>
        /// Exposes the wrapped agent for callers that need agent members the interface does not
        /// carry.
        /// </summary>
        public NavMeshAgent NavMeshAgent => _navMeshAgent;

        /// <summary>
        /// On a miss the output falls back to the unchanged input, so callers always get a usable
        /// position. The return value tells whether the point was snapped within maxDistance, which
        /// is 10 by default.
        /// </summary>
        public bool TrySamplePosition(Vector3 sourcePosition, out Vector3 sampledPosition, float maxDistance = 10, int areaMask = NavMesh.AllAreas)
        {
            bool canSample = NavMesh.SamplePosition(sourcePosition, out var navMeshHit,maxDistance, areaMask);
            
            sampledPosition = canSample ? navMeshHit.position : sourcePosition;
            return canSample;
        }

        /// <summary>
        /// The return value reflects only whether the sampled point is reachable, not whether
        /// sampling succeeded. On a miss the raw input is tested instead.
        /// </summary>
        public bool TrySamplePositionPath(Vector3 sourcePosition, out Vector3 sampledPosition, float maxDistance = 10f, int areaMask = NavMesh.AllAreas)
        {
            bool canSample = NavMesh.SamplePosition(sourcePosition, out var navMeshHit,maxDistance, areaMask);
            
            sampledPosition = canSample ? navMeshHit.position : sourcePosition;
            canSample = TryPathReachable(sourcePosition, sampledPosition);
            return canSample;
        }

        /// <summary>
        /// Returns false without querying the agent when it is disabled or off the NavMesh.
        /// </summary>
        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            return _navMeshAgent.enabled && _navMeshAgent.isOnNavMesh && _navMeshAgent.CalculatePath(targetPosition, path);
        }

        /// <summary>
        /// Builds a fresh path from the agent to targetPos. Only PathComplete passes, so partial or
        /// invalid paths count as unreachable.
        /// </summary>
        public bool TryPathReachable(Vector3 startPos, Vector3 targetPos)
        {
            NavMeshPath navMeshPath = new NavMeshPath();
            return _navMeshAgent.CalculatePath(targetPos, navMeshPath) && navMeshPath.status == NavMeshPathStatus.PathComplete;
        }
    }
}
