/*
 * Fills the ability HUD when Zenject injects IAbilities: each spawned ability, in slot order, gets
 * a view popped from a pool built on this object, and the set-up views are passed to _views
 * through AddTo.
 */
using System.Collections.Generic;
using Zenject;
using System.Linq;
using Extensions;
using UnityEngine;

namespace Abilities
{
    public class AbilitiesHUDViewContainer : BaseBehaviour
    {
        [SerializeField] private List<AbilityHUDView> _views;
        private ChildrenPool<AbilityHUDView> _viewPool;

        [Inject]
        private void Construct(IAbilities abilities)
        {
            base.Construct();
            _viewPool = new(this);
            
            abilities.SpawnedAbilities
                .OrderBy(a => a.SlotNumber)
                .Select(a => _viewPool.Pop().Setup(a))
                .AddTo(_views);
        }
    }
}
