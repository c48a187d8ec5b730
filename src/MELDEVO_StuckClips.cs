using System.Collections.Generic;
using UnityEngine;
using DALDELOR.Scripts;

/// <summary>
/// Keeps projectiles stuck on moving characters: each clip holds a body local position that gets
/// re-applied each late update, so the body's animation drags along. If the target is gone the
/// clip drops off and despawns.
/// </summary>
public class MELDEVO_StuckClips : MonoBehaviour
{
    /// <summary>
    /// Version is the clip's SpawnVersion at stick time. A pooled clip respawned elsewhere no
    /// longer matches, and its entry is dropped instead of dragged along.
    /// </summary>
    private struct Entry
    {
        public PPRHD_Decal Clip;
        public int Version;
        public Transform Target;
        public Vector3 LocalPosition;
        public Quaternion LocalRotation;
    }

    private readonly List<Entry> _entries = new List<Entry>();

    /// <summary>
    /// The ride along the flight direction is only used when it lands within this distance of the
    /// hit point.
    /// </summary>
    private const float MaxSnapDistance = 0.6f;

    /// <summary>Part of the half extent a snapped point may land within.</summary>
    private const float SnapEdgeKeep = 0.85f;

    //reused buffers for the visual anchor search
    private static readonly List<SkinnedMeshRenderer> SkinnedBuffer = new List<SkinnedMeshRenderer>();
    private static readonly List<MeshRenderer> MeshBuffer = new List<MeshRenderer>();

    private Transform _anchor;
    private Renderer _bodyRenderer;

    /// <summary>
    /// The visual anchor of the body this component sits on, found once.
    /// </summary>
    private Transform Anchor
    {
        get
        {
            if (!_anchor)
            {
                // Searched again only when the cached anchor is null or destroyed. The body
                // renderer is set at the same time.
                _anchor = FindVisualAnchor(transform, out _bodyRenderer);
            }
            return _anchor;
        }
    }

    /// <summary>
    /// Projects a hit onto the face of the body renderer's local bounds that the punch axis
    /// (thinnest extent) points at. False when the body has no renderer to snap to.
    /// </summary>
    public static bool TrySnapToBody(Transform body, Vector3 point, Vector3 direction, out Vector3 surfacePoint, out Vector3 surfaceNormal)
    {
        surfacePoint = point;
        surfaceNormal = -direction;
        // Without a body, the outputs stay at the hit point, with the normal facing back along the
        // flight.
        return body && GetOrAdd(body).TrySnap(point, direction, out surfacePoint, out surfaceNormal);
    }

    private bool TrySnap(Vector3 point, Vector3 direction, out Vector3 surfacePoint, out Vector3 surfaceNormal)
    {
        surfacePoint = point;
        surfaceNormal = -direction;
        Transform anchor = Anchor;
        if (!_bodyRenderer || !anchor)
        {
            return false;
        }

        Bounds bounds = _bodyRenderer.localBounds;
        Vector3 size = bounds.size;
        //punch axis is the body's thinnest local extent
        int axis = size.x <= size.y && size.x <= size.z ? 0 : size.y <= size.z ? 1 : 2;

        Matrix4x4 toLocal = anchor.worldToLocalMatrix;
        // Start one direction length back along the flight, so the ride below comes from in front
        // of the hit.
        Vector3 localPoint = toLocal.MultiplyPoint3x4(point - direction);
        Vector3 localDir = toLocal.MultiplyVector(direction);
        // Flying toward +axis hits the min face. Example: center 0 and size 0.3 on a +z shot give
        // sign -1 and surface -0.15.
        float sign = localDir[axis] > 0f ? -1f : 1f;
        float surface = bounds.center[axis] + sign * size[axis] * 0.5f;

        // Fallback is a straight projection of the hit onto the face plane.
        Vector3 snapped = toLocal.MultiplyPoint3x4(point);
        snapped[axis] = surface;

        //ride the flight direction to the hit face when that lands near, so the snap keeps the
        //lateral spot
        if (Mathf.Abs(localDir[axis]) > 1e-5f)
        {
            // Solves for the point on the flight line whose axis coordinate equals the face.
            Vector3 rides = localPoint + localDir * ((surface - localPoint[axis]) / localDir[axis]);
            // Compared in world space, squared to skip the square root.
            if ((anchor.TransformPoint(rides) - point).sqrMagnitude < MaxSnapDistance * MaxSnapDistance)
            {
                snapped = rides;
            }
        }

        //keep clear of the silhouette, grazing rides would otherwise stick
        //floating over the edge or around a corner
        for (int i = 0; i < 3; i++)
        {
            if (i == axis)
            {
                continue;
            }
            // Example: an extent of 0.5 allows 0.2125 either side of the center.
            float margin = size[i] * 0.5f * SnapEdgeKeep;
            snapped[i] = Mathf.Clamp(snapped[i], bounds.center[i] - margin, bounds.center[i] + margin);
        }

        Vector3 localNormal = Vector3.zero;
        localNormal[axis] = sign;
        surfacePoint = anchor.TransformPoint(snapped);
        surfaceNormal = anchor.TransformDirection(localNormal).normalized;
        return true;
    }

    /// <summary>
    /// Holds the projectile at its current spot relative to the body's visual anchor.
    /// Must run after the clip's OnSpawned.
    /// </summary>
    public static void Stick(GameObject clip, Transform body)
    {
        if (!clip || !body || !clip.TryGetComponent(out PPRHD_Decal decal))
        {
            return;
        }

        MELDEVO_StuckClips sticker = GetOrAdd(body);
        // Stick records the spot relative to the visual anchor. StickLocal records it relative to
        // the given body itself.
        sticker.Add(decal, sticker.Anchor);
    }

    /// <summary>
    /// Holds the clip at the given local spot on the given body.
    /// </summary>
    public static void StickLocal(GameObject clip, Transform body, Vector3 localPosition, Quaternion localRotation)
    {
        if (!clip || !body || !clip.TryGetComponent(out PPRHD_Decal decal))
        {
            return;
        }

        GetOrAdd(body).Add(decal, body, localPosition, localRotation);
    }

    /// <summary>
    /// Re-sticks every clip riding the old body onto the new one: clips whose anchor names match
    /// keep the same local spot on the new anchor, the rest keep their current spot relative to
    /// the new body.
    /// </summary>
    public static void Transfer(Transform from, Transform to)
    {
        if (!from || !to || from == to || !from.TryGetComponent(out MELDEVO_StuckClips old))
        {
            return;
        }

        MELDEVO_StuckClips clips = GetOrAdd(to);
        Transform toAnchor = clips.Anchor;
        foreach (Entry entry in old._entries)
        {
            if (!IsAlive(entry))
            {
                continue;
            }

            //same anchor name, the local spot carries over to the new body
            if (toAnchor != to && toAnchor.name == entry.Target.name)
            {
                clips.Add(entry.Clip, toAnchor, entry.LocalPosition, entry.LocalRotation);
            }
            else
            {
                // Uses the clip's current world pose, last set by Place, relative to the new body
                // root.
                clips.Add(entry.Clip, to);
            }
        }

        // Emptied and disabled so the old body can neither move nor despawn the transferred clips,
        // even when it is destroyed.
        old._entries.Clear();
        old.enabled = false;
    }

    private static MELDEVO_StuckClips GetOrAdd(Transform body)
    {
        if (!body.TryGetComponent(out MELDEVO_StuckClips sticker))
        {
            sticker = body.gameObject.AddComponent<MELDEVO_StuckClips>();
        }
        return sticker;
    }

    private void Add(PPRHD_Decal clip, Transform target)
    {
        Transform projectile = clip.transform;
        Add(clip, target, target.InverseTransformPoint(projectile.position), Quaternion.Inverse(target.rotation) * projectile.rotation);
    }

    private void Add(PPRHD_Decal clip, Transform target, Vector3 localPosition, Quaternion localRotation)
    {
        _entries.Add(new Entry
        {
            Clip = clip,
            Version = clip.SpawnVersion,
            Target = target,
            LocalPosition = localPosition,
            LocalRotation = localRotation
        });
        // Needed because LateUpdate disables the component whenever its list runs empty.
        enabled = true;
        //snap now, not in the next late update, a transfer onto a new body must not skip a frame
        Place(_entries[_entries.Count - 1]);
    }

    private void LateUpdate()
    {
        // Backward so RemoveAt does not shift unvisited entries.
        for (int i = _entries.Count - 1; i >= 0; i--)
        {
            Entry entry = _entries[i];
            if (!IsAlive(entry))
            {
                //drop dead entries, a clip still on the same spawn whose target is gone despawns
                if (entry.Clip && entry.Clip.isActiveAndEnabled && entry.Clip.SpawnVersion == entry.Version)
                {
                    entry.Clip.OnDespawned();
                }
                _entries.RemoveAt(i);
                continue;
            }

            Place(entry);
        }

        if (_entries.Count == 0)
        {
            enabled = false;
        }
    }

    private static void Place(Entry entry)
    {
        entry.Clip.transform.SetPositionAndRotation(
            entry.Target.TransformPoint(entry.LocalPosition),
            entry.Target.rotation * entry.LocalRotation);
    }

    private void OnDestroy()
    {
        //no pool left, nothing to despawn into
        if (Pool.Instance == null)
        {
            return;
        }

        foreach (Entry entry in _entries)
        {
            if (entry.Clip && entry.Clip.isActiveAndEnabled && entry.Clip.SpawnVersion == entry.Version)
            {
                entry.Clip.OnDespawned();
            }
        }
        _entries.Clear();
    }

    private static bool IsAlive(Entry entry)
    {
        return entry.Target && entry.Clip && entry.Clip.isActiveAndEnabled && entry.Clip.SpawnVersion == entry.Version;
    }

    /// <summary>
    /// The character's visual anchor: the root bone of the biggest enabled skinned mesh, else the
    /// biggest enabled mesh renderer, else the root; bodyRenderer is the renderer found.
    /// </summary>
    private static Transform FindVisualAnchor(Transform root, out Renderer bodyRenderer)
    {
        bodyRenderer = null;

        root.GetComponentsInChildren(false, SkinnedBuffer);
        SkinnedMeshRenderer body = null;
        float bestVolume = 0f;
        foreach (SkinnedMeshRenderer skinned in SkinnedBuffer)
        {
            if (!skinned.enabled || !skinned.sharedMesh)
            {
                continue;
            }
            // The squared diagonal of mesh-space bounds is used only to rank renderers. It is
            // unaffected by the animation pose.
            float volume = skinned.sharedMesh.bounds.size.sqrMagnitude;
            if (volume > bestVolume)
            {
                bestVolume = volume;
                body = skinned;
            }
        }
        SkinnedBuffer.Clear();
        if (body)
        {
            bodyRenderer = body;
            // Without a root bone the renderer's own transform anchors.
            return body.rootBone ? body.rootBone : body.transform;
        }

        root.GetComponentsInChildren(false, MeshBuffer);
        MeshRenderer plainBody = null;
        bestVolume = 0f;
        foreach (MeshRenderer mesh in MeshBuffer)
        {
            if (!mesh.enabled)
            {
                continue;
            }
            // Here bounds are world space, so the scale of the renderer counts.
            float volume = mesh.bounds.size.sqrMagnitude;
            if (volume > bestVolume)
            {
                bestVolume = volume;
                plainBody = mesh;
            }
        }
        MeshBuffer.Clear();
        bodyRenderer = plainBody;
        // bodyRenderer stays null when nothing renders, which makes TrySnap return false.
        return plainBody ? plainBody.transform : root;
    }
}
