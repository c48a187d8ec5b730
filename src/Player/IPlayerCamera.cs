/*
 * Declares the camera contract the player code reads: rotation and direction vectors, position, a
 * recoil controller, and visibility, pointing and obstacle queries against components or any Unity
 * object.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Player
{
    public interface IPlayerCamera
    {
        [NotNull] Transform Transform { get; }
        Vector2 Rotation { get; set; }
        Vector3 Right { get; }
        Vector3 Left { get;  }
        Vector3 Forward { get; set; }
        Vector3 Position { get; }
        RecoilController Recoil { get; }
        bool HasObstaclesBetween<T>(T target, LayerMask? mask = null, params Collider[] ignoredColliders) where T : UnityEngine.Object;
        bool IsVisible(Component component);
        bool IsPointedAt(Component component);
    }
}
