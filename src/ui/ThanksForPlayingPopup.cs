/*
 * Marks the popup as shown in the game profile, and saves the profile, each time it opens, so
 * WasShown is true from then on. The wishlist button opens the wishlist page and then closes the
 * popup.
 */
using Progress;
using UI.Base;
using Zenject;

namespace UI
{
    public class ThanksForPlayingPopup : BaseWindow<ThanksForPlayingPopup>
    {
        private const string FLAG = "thank_you_popup_shown";

        [Inject] private IGameProfile _gameProfile;

        public bool WasShown => _gameProfile.Flags.Has(FLAG);

        public override bool CanBeClosedByPressedBack => false;

        public override ThanksForPlayingPopup Open(params object[] args)
        {
            // The flag is saved before the window opens, so it persists even if the popup is never
            // closed normally.
            _gameProfile.Flags.Set(FLAG);
            _gameProfile.Save();

            return base.Open(args);
        }

        public void OnPressedWishlist()
        {
            PPRHD_ButtonWishlistOnSteam.OpenWishlist();
            Close();
        }
    }
}
