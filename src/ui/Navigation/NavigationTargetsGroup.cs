/*
 * Returns the first active child NavigationTarget whose IsEnabled holds, or null.
 */
using System.Linq;

namespace UI.Navigation
{
    public class NavigationTargetsGroup : BaseBehaviour
    {
        public NavigationTarget FirstEnabledTarget => GetComponentsInChildren<NavigationTarget>()
            .FirstOrDefault(t => t.IsEnabled);
    }
}
