/*
 * Gameplay state that resumes the music before the base entry logic.
 */
using Zenject;

namespace StateMachine.States
{
    public class PlayState : GameState, IPlayState
    {
        public override void OnEnter(params object[] args)
        {
            PPRHD_Music.Instance.Resume();
            base.OnEnter(args);
        }
    }
}
