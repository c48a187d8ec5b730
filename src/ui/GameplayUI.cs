/*
 * Gameplay window that back cannot close and that leaves gameplay running.
 */
using UI.Base;

namespace UI
{
    public class GameplayUI : BaseWindow<GameplayUI>
    {
        public override bool CanBeClosedByPressedBack => false;
        public override bool PausesGameplay => false;
    }
}
