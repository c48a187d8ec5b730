/*
 * Reading state with PauseState's sound handling: music muted on entry, unmuted with the read-exit
 * sound on exit.
 */
using UI;
using Zenject;

namespace StateMachine.States
{
    public class ReadingState : GameState, IPauseState
    {
        public override void OnEnter(params object[] args)
        {
            GameSounds.Instance.Music.setMute(true);
            
            base.OnEnter(args);
        }
        
        public override void OnExit()
        {
            GameSounds.Instance.Music.setMute(false);
            GameSounds.Instance.PlayOneShot("event:/SFX/Player/ReadExit");
            
            base.OnExit();
        }
    }
}
