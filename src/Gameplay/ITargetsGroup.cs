/*
 * Exposes a reactive collection of sub-target GameObjects for a target group.
 */
using UniRx;
using UnityEngine;

namespace Gameplay
{
    public interface ITargetsGroup
    {
        IReadOnlyReactiveCollection<GameObject> SubTargets { get; }
    }
}
