/*
 * Keeps one persistent music controller across scenes and ties the injected music and sound
 * services to game state. Pause, death and victory states mute effects and set MusicPause to 1.
 * Loading mutes effects only. The global time scale drives a Slowmotion parameter. The public
 * methods forward to the same services.
 */
using System;
using DALDELOR.Scripts.ToolsEngine;
using StateMachine;
using StateMachine.States;
using UniRx;
using UnityEngine;
using Zenject;

public class PPRHD_Music : BaseBehaviour
{
    [Inject]
    private IGameStateMachine _gameStateMachine;

    [Inject]
    private IGameMusic _music;

    [Inject]
    private IGameSounds _sfx;

    public static PPRHD_Music Instance { get; private set; }


    protected override void Construct()
    {
        base.Construct();
        // DontDestroyOnLoad only works on root objects, so the parent is cleared first.
        transform.parent = null;

        // A second copy destroys itself and returns before subscribing, so only the first instance
        // drives the parameters.
        if (Instance != null && Instance != this)
        {
            DestroyImmediate(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        // AddTo ends this subscription when this object is destroyed.
        _music.CurrentMusic.Subscribe(m => what_is_playing_right_now = m).AddTo(this);
        
        _gameStateMachine.CurrentState.Subscribe(state =>
        {
            if (state is IPauseState or DeadState or VictoryState)
            {
                _sfx.Sfx.setMute(true);
                _music.SetParameter(1, "MusicPause");
            }
            else
            {
                _sfx.Sfx.setMute(state is LoadingState);
                _music.SetParameter(0, "MusicPause");
            }
        });
        
        TimeScaleReactiveStatic.TimeScale.Subscribe(x =>
        {
            // Slowmotion rises as time slows: a scale of 0.25 gives 0.75, and normal speed gives
            // 0.
            _music.SetParameter(1 - x, "Slowmotion");
        });
    }

    public Music what_is_playing_right_now;
    public void Play(Music music) => _music.Play(music);
    public void Stop() => _music.Stop();
    public void Pause() => _music.Pause();
    public void Resume() => _music.Resume();
    public void UpdateRegionParam(GameMusic.Region region) => _music.UpdateRegionParam(region);
    public void PlaySound(string eventName, Vector3 position = default, bool playerIsCenter = false) =>
        _sfx.PlayOneShot(eventName, position, playerIsCenter);
}
