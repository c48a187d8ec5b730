/*
 * Builds navmesh paths and lays a dotted trail of prefab copies from the player to each available
 * target of the current state. The static FindPath snaps both ends to the navmesh and returns the
 * corner list, adding a reversed search from the end when the path is partial. The instance
 * FindPath walks each corner segment and places points every half unit. ClearPath deactivates the
 * placed points into _pathPointsPool, which FindPath checks before copying the prefab.
 */
using System.Collections.Generic;
using System.Linq;
using Extensions;
using Options;
using UniRx;
using UnityEngine;
using UnityEngine.AI;
using Zenject;

namespace Gameplay
{
    public class LevelTargetsPaths : BaseBehaviour
    {
        [Inject] private ILevelStates _levelStates;
        [Inject] private IPlayer _player;
        [Inject] private DevOptions _devOptions;
        readonly List<GameObject> _pathPoints = new();
        readonly List<GameObject> _pathPointsPool = new();

        protected override void Construct()
        {
            base.Construct();
        }

        private void FindPath()
        {
            ClearPath();
            var pathLinkView = _devOptions.PathLinkPrefab;
            // Sets the scale on the DevOptions prefab itself before any copy is made from it.
            pathLinkView.transform.localScale = 0.2f * Vector3.one;
            // Every trail starts at the player, not at the previous target.
            var startPosition = _player.Position;
            foreach (var stateTarget in _levelStates.StateTargets.Where(t => t.IsAvailable))
            {
                var endPosition = stateTarget.Position;
                var polyPath = FindPath(startPosition, endPosition);
                for (var i = 0; i < polyPath.Count - 1; i++)
                {
                    var pointA = polyPath[i];
                    var pointB = polyPath[i + 1];
                    var dist = Vector3.Distance(pointA, pointB);
                    // Points go every 0.5 units from pointA: a 1.2 unit segment gives step 2 and
                    // points at t = 0, 0.42 and 0.83.
                    var step = Mathf.FloorToInt(dist / 0.5f);
                    for (var j = 0; j <= step; j++)
                    {
                        var pointPosition = Vector3.Lerp(pointA, pointB, j * 0.5f / dist);
                        var newPoint = (_pathPointsPool.PeekLast() ?? pathLinkView.Copy()).Activate();
                        newPoint.transform.position = pointPosition;
                        _pathPoints.Add(newPoint);
                    }
                }
            }
        }

        private void ClearPath()
        {
            foreach (var point in _pathPoints)
            {
                _pathPointsPool.Add(point.Deactivate());
            }

            _pathPoints.Clear();
        }

        public static List<Vector3> FindPath(Vector3 startPoint, Vector3 endPoint)
        {
            startPoint = FindNearestNavMeshPoint(startPoint);
            endPoint = FindNearestNavMeshPoint(endPoint);
            var path = new NavMeshPath();
            var res = new List<Vector3>();
            // A failed calculation returns an empty list.
            if (!NavMesh.CalculatePath(startPoint, endPoint, NavMesh.AllAreas, path))
            {
                return res;
            }

            // Complete and partial paths contribute their corners; invalid ones contribute none.
            if (path.status != NavMeshPathStatus.PathInvalid)
            {
                res.AddRange(path.corners);
            }

            // For a partial path, a search from endPoint back to startPoint is appended reversed,
            // so the list ends at endPoint; the two halves need not meet.
            if (path.status == NavMeshPathStatus.PathPartial &&
                NavMesh.CalculatePath(endPoint, startPoint, NavMesh.AllAreas, path) &&
                path.status != NavMeshPathStatus.PathInvalid)
            {
                res.AddRange(path.corners.Reverse());
            }

            return res;
        }

        public static Vector3 FindNearestNavMeshPoint(Vector3 position)
        {
            // Searches within 100 units and returns Vector3.zero when nothing is found.
            if (!NavMesh.SamplePosition(position, out var c, 100f, NavMesh.AllAreas))
                return Vector3.zero;
            return c.position;
        }
    }
}
