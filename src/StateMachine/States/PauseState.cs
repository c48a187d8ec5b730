/*
 * Pause state that mutes music on entry, then on exit unmutes it and plays the read-exit sound,
 * each before the base handler.
 */
using UI;
using Zenject;

namespace StateMachine.States
{
    public class PauseState : GameState, IPauseState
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
