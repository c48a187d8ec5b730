/*
 * Wraps navigation for an agent: destination, speed, off-mesh-link traversal, warping and path
 * calculation, with the underlying Unity NavMeshAgent also exposed directly.
 */
using UnityEngine;
using UnityEngine.AI;

namespace AI.PathFinding
{
    public interface IPathController
    {
        int AreaMask { set; }
        bool UpdateRotation { set; }
        bool Enabled { get; set; }
        Vector3 Destination { get; set; }
        bool IsOnNavMesh { get; }
        float Speed { get; set; }
        Vector3 Velocity { get; }
        bool AutoTraverseOffMeshLink { set; }
        bool IsOnOffMeshLink { get; }
        OffMeshLinkData CurrentOffMeshLinkData { get; }
        float Height { get; }
        void Warp(Vector3 position);
        NavMeshAgent NavMeshAgent { get; }
        /// <summary>
        /// Both sampling methods search within maxDistance, 10 units by default, over all NavMesh
        /// areas unless a mask is given, returning success as a bool and the point through the out
        /// parameter.
        /// </summary>
        bool TrySamplePosition(Vector3 sourcePosition, out Vector3 sampledPosition, float maxDistance = 10f, int areaMask = NavMesh.AllAreas);
        bool TrySamplePositionPath(Vector3 sourcePosition, out Vector3 sampledPosition, float maxDistance = 10f, int areaMask = NavMesh.AllAreas);
        bool CalculatePath(Vector3 targetPosition, NavMeshPath path);
    }
}
