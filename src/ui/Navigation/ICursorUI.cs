/*
 * UI cursor that focuses and selects navigation targets, polls input, and reports lock and
 * switchable-UI state.
 */
namespace UI.Navigation
{
    public interface ICursorUI
    {
        bool IsOverSwitchableUI { get; }
        bool IsLockedHorizontally { get; }
        bool IsLockedVertically { get; }

        void FocusTarget(NavigationTarget target);
        void SelectTarget();
        void UpdateInput();
    }
}
