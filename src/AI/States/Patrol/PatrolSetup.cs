/*
 * Holds a spawner's patrol settings and the editor tools that edit its route. All of them work on
 * the spawner's PatrolPoints list, so Spawner must be assigned first. DrawGizmos rebuilds the
 * route in the same order PatrolState follows: the spawner is prepended when IncludeSpawnPoint is
 * set or only one point exists, then the list is reversed if Reversed is set. Copy and paste move
 * the settings, plus each point's local position and rotation, through the system clipboard as
 * JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using UnityEngine;

namespace AI.States.Patrol
{
    [Serializable]
    public class PatrolSetup
    {
        public PPRHD_AI_Spawner Spawner { get; set; }
        
        public float WaitAtPointTime = 1f;
        public bool Reversed;
        public bool Cycled;
        public bool IncludeSpawnPoint = true;
        
        public void DrawGizmos()
        {
            
            // Works on a separate list of the non-null points, so the insert and reversal below
            // leave the spawner's own list untouched.
            List<Transform> allPoints = Spawner.PatrolPoints.Where(p => p != null).Select(p => p.transform).ToList();

            void DrawConnection(Vector3 p1, Vector3 p2)
            {
                PPRHD_static_tools.DrawGizmoLine(p1,p2, Color.green);
                // The arrow spans the first 30% of the segment from p1, showing the direction of
                // travel.
                Vector3 eulerAngles = (p2 - p1);
                PPRHD_static_tools.DrawDirectionArrow(p1,p1 + eulerAngles * 0.3f, default);
            }

            void DrawPoint(Transform transform)
            {
                Gizmos.color = Color.blue;
                Gizmos.DrawSphere(transform.position, 0.25f);
                // CreatePoint names points "<spawner>_patrol_point_<n>", so a point named
                // "Guard_patrol_point_3" on spawner "Guard" is labelled "point_3".
                string label = transform.name.Replace(Spawner.name + "_patrol_", "");
                GizmoUtility.HandleLabel(transform.position + new Vector3(0f, -0.5f), label, 0.5f, Color.red);
                PPRHD_static_tools.DrawDirectionArrow(transform, false, Color.blue, 1f, 0.7f);
            }

            if (allPoints.Count == 0)
            {
                return;
            }

            // A single point still gets the spawner prepended, so at least one segment exists.
            if (IncludeSpawnPoint || allPoints.Count == 1)
            {
                allPoints.Insert(0,Spawner.transform);
            }

            if (Reversed)
            {
                allPoints.Reverse();
            }

            Color temp = Gizmos.color;
            
            // Each pass draws one segment together with its start point. The final point starts no
            // segment, so it is drawn after the loop.
            for (int i = 0; i < allPoints.Count - 1; i++)
            {
                Transform p1 = allPoints[i];
                Transform p2 = allPoints[i + 1];
                DrawConnection(p1.position,p2.position);
                DrawPoint(p1);
                
            }
            
            DrawPoint(allPoints.Last());
            
            if (Cycled)
            {
                DrawConnection(allPoints.Last().position,allPoints.First().position);
            }

            Gizmos.color = temp;
        }

        public void AddPoint()
        {
            Transform lastTransform = Spawner.PatrolPoints.LastOrDefault();
            Transform newTransform = CreatePoint().transform;
            Spawner.PatrolPoints.Add(newTransform);
            // The new point goes 2 units ahead of the previous last point, or of the spawner when
            // there is none, and faces the same way.
            Transform spawnOrLastPoint = lastTransform ? lastTransform.transform : Spawner.transform;
            
            newTransform.position = spawnOrLastPoint.position + spawnOrLastPoint.forward * 2f;
            newTransform.forward = spawnOrLastPoint.forward;
        }

        public PatrolPoint CreatePoint(int index = -1)
        {
            Transform lastTransform = Spawner.PatrolPoints.LastOrDefault();
            if (index < 0)
            {
                // Default numbering: with 3 points the new one is numbered 4, and with none it is
                // numbered 1. PatrolState passes 0 for its spawn point.
                index = lastTransform ? Spawner.PatrolPoints.Count + 1 : 1;
            }
            
            GameObject go = new GameObject($"{Spawner.name}_patrol_point_{index}");
            go.transform.SetParent(Spawner.transform, false);
            return go.AddComponent<PatrolPoint>();
        }

        private bool ShowCopyButton => Spawner.PatrolPoints.Count > 0;
        private void CopyPoints()
        {
            // Round-tripping through JSON copies this setup's serialized fields into the buffer
            // type, which then gains the points' local positions and Euler angles.
            BufferedPatrolSetup saved = JsonUtility.FromJson<BufferedPatrolSetup>(JsonUtility.ToJson(this));
            saved.Positions = Spawner.PatrolPoints.Select(p => p.localPosition).ToList();
            saved.Rotations = Spawner.PatrolPoints.Select(p => p.localEulerAngles).ToList();
            GUIUtility.systemCopyBuffer = JsonUtility.ToJson(saved);
        }

        private bool ShowPasteButton => TryGetBufferedSetup(out _);

        private void PastePoints()
        {
            if (!TryGetBufferedSetup(out BufferedPatrolSetup bufferedSetup))
            {
                return;
            }
            // Spawner is an auto-property, which JsonUtility does not serialize, so it survives
            // this overwrite. The old points are then destroyed and rebuilt from the buffer,
            // pairing positions and rotations by index.
            JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(bufferedSetup), this);
            
            foreach (Transform patrolPoint in Spawner.PatrolPoints)
            {
                UnityEngine.Object.DestroyImmediate(patrolPoint.gameObject);
            }
            
            Spawner.PatrolPoints.Clear();
            
            for (int i = 0; i < bufferedSetup.Positions.Count; i++)
            {
                Transform spawnedPoint = CreatePoint().transform;
                Spawner.PatrolPoints.Add(spawnedPoint);
                spawnedPoint.localPosition = bufferedSetup.Positions[i];
                spawnedPoint.localEulerAngles = bufferedSetup.Rotations[i];
            }
            
            Spawner.TrySetDirty();
        }

        private static bool TryGetBufferedSetup(out BufferedPatrolSetup bufferedSetup)
        {
            // A plain text check for both list names filters out unrelated clipboard text before
            // parsing. A buffer with no positions counts as invalid, and a null result compares
            // false.
            bool validBuffer = GUIUtility.systemCopyBuffer.Length > 0 && GUIUtility.systemCopyBuffer.Contains("Positions") && GUIUtility.systemCopyBuffer.Contains("Rotations");
            bufferedSetup = validBuffer ? JsonUtility.FromJson<BufferedPatrolSetup>(GUIUtility.systemCopyBuffer) : null;
            return bufferedSetup?.Positions.Count > 0;
        }
        
        [Serializable]
        private class BufferedPatrolSetup : PatrolSetup
        {
            public List<Vector3> Positions;
            public List<Vector3> Rotations;
        }
    }
}
