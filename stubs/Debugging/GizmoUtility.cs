// Stand-in for GizmoUtility (editor gizmo label helper): draws nothing.
using UnityEngine;

public static class GizmoUtility
{
    public static void HandleLabel(Vector3 position, string text, float size, Color color)
    {
    }
}
