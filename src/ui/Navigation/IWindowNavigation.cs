/*
 * Window navigation that can be toggled, exposes the focused target reactively, and refreshes or
 * focuses targets under a transform.
 */
using UniRx;
using UnityEngine;

namespace UI.Navigation
{
    public interface IWindowNavigation
    {
        bool Enabled { get; set; }
        IReadOnlyReactiveProperty<NavigationTarget> CurrentTarget { get; }

        void UpdateTargetsList();
        void FocusFirstTargetIn(Transform root);
        void OnTargetAwaked(NavigationTarget target);
    }
}
