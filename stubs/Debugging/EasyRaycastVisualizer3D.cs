// Stand-in for EasyRaycastVisualizer3D (editor ray-drawing helper): each cast forwards to
// UnityEngine.Physics with the same arguments; the drawing part is left out (nothing is drawn).
using UnityEngine;

public static class EasyRaycastVisualizer3D
{
    public static RaycastHit Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal, bool draw = false)
    {
        Physics.Raycast(origin, direction, out var hit, maxDistance, layerMask, queryTriggerInteraction);
        return hit;
    }

    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
    {
        return Physics.Raycast(origin, direction, out hitInfo, maxDistance, layerMask);
    }

    public static bool Raycast(Vector3 origin, Vector3 direction, ref RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal, bool draw = false)
    {
        return Physics.Raycast(origin, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
    }

    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction, bool draw)
    {
        return Physics.Raycast(ray, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
    }

    public static bool Raycast(Ray ray, ref RaycastHit hitInfo, float maxDistance, int layerMask)
    {
        return Physics.Raycast(ray, out hitInfo, maxDistance, layerMask);
    }

    public static RaycastHit SphereCast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal, bool draw = false)
    {
        Physics.SphereCast(origin, radius, direction, out var hit, maxDistance, layerMask, queryTriggerInteraction);
        return hit;
    }

    public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        return Physics.SphereCast(origin, radius, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
    }

    public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, ref RaycastHit hitInfo, float maxDistance, int layerMask)
    {
        return Physics.SphereCast(origin, radius, direction, out hitInfo, maxDistance, layerMask);
    }

    public static RaycastHit Linecast(Vector3 start, Vector3 end, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal, bool draw = false)
    {
        Physics.Linecast(start, end, out var hit, layerMask, queryTriggerInteraction);
        return hit;
    }
}
