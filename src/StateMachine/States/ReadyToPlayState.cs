/*
 * Waiting state between loading and play. On entry it either switches to PlayState at the end of
 * the frame, when the skip option is set, or shows the loading screen's continue prompt, whose
 * callback runs PlayState. On exit it closes the loading screen if it is open and activates the
 * player.
 */
using Cysharp.Threading.Tasks;
using Extensions;
using Options;
using UI;
using Zenject;

namespace StateMachine.States
{
    public class ReadyToPlayState : GameState, IPauseState
    {
        [Inject] private ILoadingScreen _loadingScreen;
        [Inject] private PPRHD_player_locomotion_rb _player;
        [Inject] private DevOptions _devOptions;
        
        public override void OnEnter(params object[] args)
        {
            base.OnEnter(args);
            
            if (_devOptions.SkipContinueLoadPhase)
            {
                ExitOnFrameEnd();
                return;
            }

            _loadingScreen.ShowContinue(() => RunState<PlayState>());
        }

        private async void ExitOnFrameEnd()
        {
            // Deferring makes RunState happen after OnEnter has returned rather than from inside
            // it.
            await UniTask.WaitForEndOfFrame();
            
            RunState<PlayState>();
        }

        public override void OnExit()
        {
            base.OnExit();

            if (_loadingScreen.IsOpened)
            {
                _loadingScreen.Close();
            }

            _player.Activate();
        }
    }
}
