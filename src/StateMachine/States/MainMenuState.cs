/*
 * On entering the main menu, notifies progress and syncs Steam achievements. A background task
 * then waits until the menu is open and shows the thanks-for-playing popup if IsJustFinished holds
 * and it was not shown before.
 */
using Cysharp.Threading.Tasks;
using Progress;
using Steamworks;
using UI;
using Zenject;

namespace StateMachine.States
{
    public class MainMenuState : GameState, INonGameplayState
    {
        [Inject] private IGameProfile _gameProfile;
        [Inject] private IGameProgress _gameProgress;
        [Inject] private PPRHD_MainMenu _mainMenu;
        [Inject] private ThanksForPlayingPopup _thanksForPlayingPopup;
        [Inject] private ISteamAchievementsSync _achievementsSync;

        public override void OnEnter(params object[] args)
        {
            _gameProgress.OnMainMenuLoaded();
            _achievementsSync.Sync();

            TryOpenThanksForPlayingPopup();
        }

        /// <summary>
        /// async void runs detached, so OnEnter returns before the wait ends.
        /// </summary>
        private async void TryOpenThanksForPlayingPopup()
        {
            await UniTask.WaitUntil(() => _mainMenu.IsOpened);

            if (_gameProfile.IsJustFinished() && _thanksForPlayingPopup.WasShown == false)
            {
                _thanksForPlayingPopup.Open();
            }
        }
    }
}
