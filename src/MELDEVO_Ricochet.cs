using UnityEngine;
using DALDELOR.Scripts.ToolsEngine;

/// <summary>
/// Projectile casts: the aim line gets an aim help sweep first, then the real cast,
/// both stepping past the shooter's own colliders.
/// </summary>
public static class MELDEVO_Ricochet
{
    public const int MaxBounces = 3;

    /// <summary>Cast range of the aim help sweep and the aim ray.</summary>
    public const float Range = 1000f;

    /// <summary>Width of the aim help sweep around the aim line.</summary>
    public const float AimHelpRadius = 0.6f;

    //step past a skipped collider before casting again
    private const float SkipStep = 0.02f;
    /// <summary>
    /// Caps how many own colliders one cast steps through. Past that cap the cast reports no hit.
    /// </summary>
    private const int MaxSkips = 8;

    /// <summary>The source's and the player's own colliders can never be hit.</summary>
    public static bool IsSkipped(Collider collider, Transform source)
    {
        if (source && collider.transform.IsChildOf(source))
        {
            return true;
        }
        PPRHD_player_locomotion_rb player = Singleton<PPRHD_player_locomotion_rb>.Instance;
        // Player tag, or any child of the player singleton. Without an instance only the tag check
        // applies.
        return collider.CompareTag("MELDEVO_PlayerTag") || (player && collider.transform.IsChildOf(player.transform));
    }

    /// <summary>
    /// SphereCast that steps through colliders belonging to the source or the player,
    /// the hit distance counts from the original origin.
    /// </summary>
    public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, float distance, int mask, Transform source, out RaycastHit hit)
    {
        // Traveled is added back onto hit.distance, so callers get the distance from the original
        // origin.
        float traveled = 0f;
        for (int i = 0; i < MaxSkips; i++)
        {
            if (traveled >= distance)
            {
                break;
            }
            if (!Physics.SphereCast(origin, radius, direction, out hit, distance - traveled, mask))
            {
                return false;
            }
            if (!IsSkipped(hit.collider, source))
            {
                hit.distance += traveled;
                return true;
            }
            // The next cast starts just past the contact. A sphere cast does not report a collider
            // it starts inside, so the skipped collider drops out.
            float step = hit.distance + SkipStep;
            origin += direction * step;
            traveled += step;
        }
        // A spent skip budget or a fully covered distance both count as no hit.
        hit = default;
        return false;
    }

    /// <summary>
    /// Casts along direction, nudging it toward anything the aim help sweep (aimHelpMask)
    /// finds around the line before the ray at the real mask.
    /// </summary>
    public static bool Raycast(Vector3 origin, ref Vector3 direction, int aimHelpMask, int mask, Transform source, out RaycastHit hit)
    {
        if (SphereCast(origin, AimHelpRadius, direction, Range, aimHelpMask, source, out hit))
        {
            // The aim help only bends the direction, which the caller gets back through ref. Its
            // hit is overwritten by the real cast.
            direction = (hit.point - origin).normalized;
        }
        return SphereCast(origin, 0.01f, direction, Range, mask, source, out hit);
    }
}
