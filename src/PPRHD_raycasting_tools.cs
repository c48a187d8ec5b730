/*
 * Singleton of raycast helpers. Each cast returns whether it hit and fills the hit data, and it
 * can draw a debug line with a small cube at the hit point. The camera cast uses the injected
 * player camera's position, and by default its forward direction, with no distance limit. The
 * static cast uses the CheckOnlyStaticGeometry mask set in the inspector; the other casts take a
 * mask from the caller.
 */
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using Zenject;

public class PPRHD_raycasting_tools : Singleton<PPRHD_raycasting_tools>
{
    [Inject] private PPRHD_player_camera _camera;
    public LayerMask CheckOnlyStaticGeometry;
    public LayerMask CheckStaticDynamicEnemies;

    public void DrawRayCastGizmo(Vector3 rayCastOrigin, Vector3 rayCastHitPoint, Color lineColor, float duration)
    {
        DebugPlus.DrawLine(rayCastOrigin, rayCastHitPoint)
            .Color(lineColor)
            .Duration(duration);

        // Marks the hit point with a white cube 0.1 units on each side, whatever lineColor is.
        DebugPlus.DrawCube(rayCastHitPoint, Vector3.one * 0.1f)
            .Color(Color.white)
            .Duration(duration);
    }

    /// <summary>
    /// Check if static collider is present, use only for firing lasers or checking if I see those narrow ranged stealth zones
    /// </summary>
    public bool RayCastCheckForStatic(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit CastResult, bool drawDebug)
    {
        Ray ray = new Ray(origin, direction);
        RaycastHit hit = new();
        if (Physics.Raycast(ray, out hit, maxDistance, CheckOnlyStaticGeometry))
        {
            CastResult = hit;
            if (drawDebug)
            {
                DrawRayCastGizmo(ray.origin, hit.point, Color.green, duration: 1.0f);
            }

            return true;
        }
        else
        {
            // On a miss the out value is reset to default, so callers must check the return value
            // before reading it.
            CastResult = default;
            return false;
        }
    }

    public bool RayCastCheckForSomething(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit CastResult, bool drawDebug, LayerMask layerMask)
    {
        Ray ray = new Ray(origin, direction);
        RaycastHit hit = new();
        if (Physics.Raycast(ray, out hit, maxDistance, layerMask))
        {
            CastResult = hit;
            if (drawDebug)
            {
                DrawRayCastGizmo(ray.origin, hit.point, Color.green, duration: 1.0f);
            }

            return true;
        }
        else
        {
            CastResult = default;
            return false;
        }
    }

    public bool TryHitSomethingFromCamera(out RaycastHit raycastHit, Vector3? direction = null, LayerMask? layerMask = null)
    {
        // Null arguments fall back to the camera's current forward and to the mask of the five
        // named layers; both are worked out again on every call.
        var dir = direction ?? _camera.transform.forward;
        direction = dir;

        var layerMa = layerMask ?? LayerMask.GetMask("Default", "PPRHD_Explosives", "PPRHD_AI", "PPRHD_Corpses", "PPRHD_Kickable");
        layerMask = layerMa;

        // Casts with infinite distance and never draws debug lines.
        return Instance
            .RayCastCheckForSomething(_camera.transform.position, direction.Value, float.PositiveInfinity, out raycastHit, false, layerMask.Value);
    }

    public bool SphereCastCheckForSomething(float radius, Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit CastResult, bool drawDebug, LayerMask layerMask)
    {
        // Starts the sphere one radius behind origin along direction. With radius 0.5 and
        // direction (0,0,1) from (0,0,0), the cast starts at (0,0,-0.5), and maxDistance is
        // measured from that point. A direction that is not unit length scales this offset too.
        Ray ray = new Ray(origin + (radius * -1.0f) * direction, direction);
        RaycastHit hit = new();
        if (Physics.SphereCast(ray, radius, out hit, maxDistance, layerMask))
        {
            CastResult = hit;
            if (drawDebug)
            {
                DrawRayCastGizmo(ray.origin, hit.point, Color.green, 1.0f);
            }

            return true;
        }
        else
        {
            CastResult = default;
            return false;
        }
    }
}
