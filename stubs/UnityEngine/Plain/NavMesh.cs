// Stand-in for UnityEngine.AI (Unity engine): no navmesh can be baked here, so sampling, path and ray queries find nothing, agents are never on a navmesh, and builds give empty data; settings are kept.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathPartial = 1,
        PathInvalid = 2
    }

    public enum NavMeshBuildSourceShape
    {
        Mesh = 0,
        Terrain = 1,
        Box = 2,
        Sphere = 3,
        Capsule = 4,
        ModifierBox = 5
    }

    public enum NavMeshCollectGeometry
    {
        RenderMeshes = 0,
        PhysicsColliders = 1
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public float distance { get; set; }
        public bool hit { get; set; }
    }

    public struct NavMeshTriangulation
    {
        public Vector3[] vertices;
        public int[] indices;
        public int[] areas;
    }

    public struct OffMeshLinkData
    {
        public Vector3 endPos => default;
    }

    public struct NavMeshBuildSettings
    {
        public int agentTypeID { get; set; }
        public float minRegionArea { get; set; }
    }

    public struct NavMeshBuildSource
    {
        public Matrix4x4 transform { get; set; }
        public Vector3 size { get; set; }
        public NavMeshBuildSourceShape shape { get; set; }
        public int area { get; set; }
        public Object sourceObject { get; set; }
    }

    public struct NavMeshBuildMarkup
    {
    }

    public sealed class NavMeshData : Object
    {
        public NavMeshData(int agentTypeID)
        {
        }
    }

    public struct NavMeshDataInstance
    {
        internal int Id;

        public bool valid => Id != 0 && NavMesh.Added.Contains(Id);

        public void Remove() => NavMesh.RemoveNavMeshData(this);
    }

    public sealed class NavMeshPath
    {
        public Vector3[] corners => Array.Empty<Vector3>();
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

        public void ClearCorners() => status = NavMeshPathStatus.PathInvalid;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        internal static readonly HashSet<int> Added = new HashSet<int>();
        private static int _nextId;

        private static readonly string[] AreaNames = { "Walkable", "Not Walkable", "Jump" };

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity), distance = float.PositiveInfinity };
            return false;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path?.ClearCorners();
            return false;
        }

        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            // Unity answers true when the ray is blocked; with no navmesh the start is off it, so it is.
            hit = new NavMeshHit { position = sourcePosition, hit = true };
            return true;
        }

        /// <summary>
        /// Only the three built-in area names are known, matched exactly. A custom area from the
        /// project's settings gives -1 here, as an unknown name does in Unity.
        /// </summary>
        public static int GetAreaFromName(string areaName) => Array.IndexOf(AreaNames, areaName);

        /// <summary>
        /// Every id gets the same answer, holding only the id and a minimum region area of 2. Unity
        /// fills in that agent type's configured values.
        /// </summary>
        public static NavMeshBuildSettings GetSettingsByID(int agentTypeID) => new NavMeshBuildSettings
        {
            agentTypeID = agentTypeID,
            minRegionArea = 2f
        };

        public static NavMeshTriangulation CalculateTriangulation() => new NavMeshTriangulation
        {
            vertices = Array.Empty<Vector3>(),
            indices = Array.Empty<int>(),
            areas = Array.Empty<int>()
        };

        public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData)
        {
            if (navMeshData == null)
                return default;
            var id = ++_nextId;
            Added.Add(id);
            return new NavMeshDataInstance { Id = id };
        }

        public static void RemoveNavMeshData(NavMeshDataInstance handle) => Added.Remove(handle.Id);
    }

    public static class NavMeshBuilder
    {
        // Render meshes and colliders are not read here: nothing is collected.
        public static void CollectSources(Transform root, int includedLayerMask, NavMeshCollectGeometry geometry,
            int defaultArea, List<NavMeshBuildMarkup> markups, List<NavMeshBuildSource> results)
        {
            results?.Clear();
        }

        // No baker here: the data stays empty; the operation ends on the next frame.
        public static AsyncOperation UpdateNavMeshDataAsync(NavMeshData data, NavMeshBuildSettings buildSettings,
            List<NavMeshBuildSource> sources, Bounds localBounds)
        {
            var operation = new AsyncOperation();
            Engine.Post(operation.Finish);
            return operation;
        }
    }

    public sealed class NavMeshObstacle : Behaviour
    {
        public bool carving { get; set; }
    }

    public class NavMeshAgent : Behaviour
    {
        private Vector3 _destination;

        public float speed { get; set; } = 3.5f;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int areaMask { get; set; } = NavMesh.AllAreas;
        public int avoidancePriority { get; set; } = 50;
        public bool autoTraverseOffMeshLink { get; set; } = true;
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public Vector3 velocity { get; set; }

        // Never placed on a navmesh: there is none.
        public bool isOnNavMesh => false;
        public bool isOnOffMeshLink => false;
        public OffMeshLinkData currentOffMeshLinkData => default;
        public bool hasPath => false;
        public bool pathPending => false;

        public Vector3 nextPosition
        {
            // No agent position is kept apart from the transform, so with updatePosition off a set
            // value is lost. Unity keeps the agent's simulated position separately.
            get => transform.position;
            set
            {
                if (updatePosition)
                    transform.position = value;
            }
        }

        public Vector3 destination
        {
            get => _destination;
            set => SetDestination(value);
        }

        // The destination is kept, but no path can be found to it.
        public bool SetDestination(Vector3 target)
        {
            _destination = target;
            return false;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            path?.ClearCorners();
            return false;
        }

        public void ResetPath()
        {
        }

        // The transform moves, but the agent finds no navmesh there.
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            return false;
        }

        /// <summary>
        /// Moves the transform by the full offset, unconstrained. Unity's Move keeps the agent on
        /// the navmesh and gives an error for an agent not placed on one.
        /// </summary>
        public void Move(Vector3 offset) => transform.position += offset;
    }
}
