/*
 * Plays game music through FMOD, with one event instance per Music value. The instances are
 * created once the FMOD runtime is initialised. Play stops every instance, starts the chosen one
 * at the INTRO region, and keeps any earlier pause. An override track can be played on top. While
 * it plays, the current track and any playing external instances are paused, the Music bus is
 * unmuted, and the MusicPause global parameter is set to 0. StopOverride restores all of these.
 * The State struct holds the track, timeline, region and pause flag for Save and Load.
 * CurrentMusic publishes track changes to subscribers.
 */
using System;
using Cysharp.Threading.Tasks;
using FMOD.Studio;
using FMODUnity;
using StateMachine;
using UniRx;
using UnityEngine;
using Zenject;
using STOP_MODE = FMOD.Studio.STOP_MODE;

public class GameMusic : IGameMusic
{
    [Inject] private IGameStateMachine _gameStateMachine;
    [Inject] private IGameSoundsContainer _soundsContainer;
    [Inject] private IGameSounds _gameSounds;
    
    private const string REGION = "REGION";
    private const string INTENSE = "INTENSE";
    private const string AMBIENTIFY = "Ambientify";
    private const string MUSIC_PAUSE = "MusicPause";
    
    /// <summary>
    /// Holds Music.None until the first successful Play, and again after Stop or ForceStop.
    /// </summary>
    private readonly ReactiveProperty<Music> _currentMusic = new();
    private readonly System.Collections.Generic.Dictionary<Music, EventInstance> _musicDictionary = new();
    private readonly System.Collections.Generic.List<EventInstance> _externalInstances = new();
    /// <summary>
    /// Tracks only the external instances this class paused itself. Instances that were paused by
    /// other code are therefore not resumed by StopOverride.
    /// </summary>
    private readonly System.Collections.Generic.List<EventInstance> _pausedByOverride = new();
    private State _currentState;
    private EventInstance _currentEventInstance;
    private EventInstance _overrideEventInstance;
    /// <summary>
    /// Captured by PlayOverride before it forces its own values, then written back by StopOverride.
    /// </summary>
    private bool _musicBusMutedBeforeOverride;
    private float _musicPauseBeforeOverride;

    public IReadOnlyReactiveProperty<Music> CurrentMusic => _currentMusic;
    /// <summary>
    /// True from PlayOverride until StopOverride clears the handle, which also blocks a second
    /// override from starting.
    /// </summary>
    public bool IsOverridden => _overrideEventInstance.isValid();
    public static IGameMusic Instance { get; private set; }

    /// <summary>
    /// The static Instance is set here, so the most recently constructed object is the one reached
    /// through it.
    /// </summary>
    public GameMusic()
    {
        Instance = this;
        Init();
    }
    
    /// <summary>
    /// This is fire-and-forget. PlayInternal also fills the dictionary if it is still empty when
    /// Play is called.
    /// </summary>
    private async void Init()
    {
        await UniTask.WaitUntil(() => RuntimeManager.IsInitialized);
        InitializeMusicInstances();
    }

    private void InitializeMusicInstances()
    {
        foreach (var music in EnumUtils.GetValues<Music>())
        {
            if (music is Music.None) 
                continue;
            // Each enum name is used as the key for looking up the FMOD event path.
            AssignMusicInstance(music, _soundsContainer.GetFmodEventByName(music.ToString()));
        }
    }
    
    public void AssignMusicInstance(Music music, string path)
    {
        // An existing entry is kept and is never replaced by a second instance.
        if (!_musicDictionary.ContainsKey(music))
        {
            _musicDictionary[music] = RuntimeManager.CreateInstance(path);
        }
    }

    public void Play(Music music)
    {
        PlayInternal(music, false);
    }

    private void PlayInternal(Music music, bool allowToPlayOnLoad)
    {
        // Calls to Play made while the game is loading are dropped. Load passes true to get past
        // this check.
        if (_gameStateMachine.IsLoading && !allowToPlayOnLoad)
        {
            return;
        }
        
        if (_musicDictionary.Count <= 0)
        {
            InitializeMusicInstances();
        }
        
        // Every known track is stopped, including the requested one, so start restarts it from the
        // beginning. Registered external instances are not touched.
        foreach (var eventInstance in _musicDictionary.Values)
        {
            eventInstance.stop(STOP_MODE.IMMEDIATE);
        }
        
        // If the music has no instance, TryGetValue sets _currentEventInstance to a default
        // handle. Later calls that check isValid then do nothing, and CurrentMusic keeps its old
        // value.
        if (_musicDictionary.TryGetValue(music, out _currentEventInstance))
        {
            UpdateRegionParam(Region.INTRO);
            // The pause flag carries over to the new track. If a pause or an override is active,
            // the track starts and is paused at once.
            var isPlaysBeforePause = _currentState.IsPaused;
            _currentState = new State { CurrentMusic = music, IsPaused = isPlaysBeforePause };
            _currentEventInstance.start();
            _currentMusic.Value = music;

            if (IsOverridden || isPlaysBeforePause)
            {
                _currentEventInstance.setPaused(true);
            }
        }
    }

    public void PlayOverride(Music music)
    {
        // Overrides do not stack. A second call while one is active is ignored.
        if (music == Music.None || IsOverridden)
        {
            return;
        }

        string path = _soundsContainer.GetFmodEventByName(music.ToString());
        if (string.IsNullOrEmpty(path))
        {
            Debug.LogWarning($"No fmod event for music {music}");
            return;
        }

        if (_currentEventInstance.isValid())
        {
            _currentEventInstance.setPaused(true);
        }
        
        PauseExternalInstances();

        _musicBusMutedBeforeOverride = GetMusicBusMute();
        // Reads the final value, which is the target of any seek in progress, so that value is
        // what gets restored later.
        _musicPauseBeforeOverride = GetGlobalParameterFinalValue(MUSIC_PAUSE);

        _gameSounds.Music.setMute(false);
        SetParameter(0f, MUSIC_PAUSE);

        // A new instance is created for each override and released in StopOverride.
        _overrideEventInstance = RuntimeManager.CreateInstance(path);
        _overrideEventInstance.start();
    }

    public void StopOverride()
    {
        if (!IsOverridden)
        {
            return;
        }

        _overrideEventInstance.stop(STOP_MODE.IMMEDIATE);
        _overrideEventInstance.release();
        // Clearing the handle makes isValid false, and that is what IsOverridden reports.
        _overrideEventInstance.clearHandle();

        _gameSounds.Music.setMute(_musicBusMutedBeforeOverride);
        SetParameter(_musicPauseBeforeOverride, MUSIC_PAUSE);

        // The main track resumes only if Pause was not called in the meantime.
        if (_currentEventInstance.isValid() && !_currentState.IsPaused)
        {
            _currentEventInstance.setPaused(false);
        }
        
        ResumeExternalInstances();
    }

    public void RegisterExternalMusic(EventInstance instance)
    {
        if (!instance.isValid()) return;
        if (_externalInstances.Contains(instance)) return;

        _externalInstances.Add(instance);
    }

    private void PauseExternalInstances()
    {
        foreach (var instance in _externalInstances)
        {
            if (!instance.isValid()) continue;

            PLAYBACK_STATE state;
            // Instances are skipped if their state cannot be read, if they are not playing, or if
            // they are already paused. Only the ones paused here are recorded.
            if (instance.getPlaybackState(out state) != FMOD.RESULT.OK)
                continue;

            if (state != PLAYBACK_STATE.PLAYING)
                continue;

            bool paused;
            var pausedResult = instance.getPaused(out paused);
            if (pausedResult == FMOD.RESULT.OK && paused)
                continue;

            instance.setPaused(true);
            _pausedByOverride.Add(instance);
        }
    }

    private void ResumeExternalInstances()
    {
        foreach (var instance in _pausedByOverride)
        {
            if (!instance.isValid()) continue;
            instance.setPaused(false);
        }

        _pausedByOverride.Clear();
    }

    private bool GetMusicBusMute()
    {
        bool value;
        var result = _gameSounds.Music.getMute(out value);
        // A failed read counts as not muted.
        return result == FMOD.RESULT.OK && value;
    }

    private static float GetGlobalParameterFinalValue(string parameterName)
    {
        float finalValue, currentValue;
        var result = RuntimeManager.StudioSystem.getParameterByName(parameterName, out currentValue, out finalValue);
        return result == FMOD.RESULT.OK ? finalValue : 0f;
    }

    /// <summary>
    /// Stops the track immediately. Stop instead sets the region to OUTRO and leaves the event
    /// running, so the event's own ending can play. Both methods clear the state, including the
    /// pause flag, and publish None.
    /// </summary>
    public void ForceStop()
    {
        if (_currentEventInstance.isValid())
        {
            _currentEventInstance.stop(STOP_MODE.IMMEDIATE);
        }
        _currentState = new State();
        _currentMusic.Value = Music.None;
    }

    public void Stop()
    {
        if (_currentEventInstance.isValid())
        {
            UpdateRegionParam(Region.OUTRO);
        }
        _currentState = new State();
        _currentMusic.Value = Music.None;
    }

    public void Pause()
    {
        _currentState.IsPaused = true;

        if (_currentEventInstance.isValid())
        {
            _currentEventInstance.setPaused(true);
        }
    }

    public void Resume()
    {
        _currentState.IsPaused = false;

        if (_currentEventInstance.isValid())
        {
            _currentEventInstance.setPaused(false);
        }
    }

    /// <summary>
    /// The region is recorded in the state only while there is a valid instance.
    /// </summary>
    public void UpdateRegionParam(Region region)
    {
        if (_currentEventInstance.isValid())
        {
            _currentState.Region = region;
            _currentEventInstance.setParameterByName(REGION, (int)region);
        }
    }

    public void UpdateIntenceParam(float intense)
    {
        if (_currentEventInstance.isValid())
        {
            _currentEventInstance.setParameterByName(INTENSE, intense);
        }
    }

    public void UpdateAmbientifyParam(float ambientify)
    {
        if (_currentEventInstance.isValid())
        {
            _currentEventInstance.setParameterByName(AMBIENTIFY, ambientify);
        }
    }

    /// <summary>
    /// Timeline position and region are read back from FMOD when a track is set. The timeline
    /// position is in milliseconds. Because State is a struct, the caller receives a copy.
    /// </summary>
    public State Save()
    {
        if (_currentState.CurrentMusic != Music.None)
        {
            var result = _currentEventInstance.getTimelinePosition(out var currentTimelinePosition);
            if (result == FMOD.RESULT.OK)
            {
                _currentState.Time = currentTimelinePosition;
            }

            var getParameterResult = _currentEventInstance.getParameterByName(REGION, out var region);
            if (getParameterResult == FMOD.RESULT.OK)
            {
                _currentState.Region = (Region)region;
            }
        }
        
        return _currentState;
    }

    /// <summary>
    /// Saved data with no track leaves the current music unchanged. Seeking and region only apply
    /// when their values are above zero, and INTRO is already set by PlayInternal. The pause is
    /// applied last.
    /// </summary>
    public void Load(State data)
    {
        if (data.CurrentMusic == Music.None)
        {
            return;
        }

        PlayInternal(data.CurrentMusic, true);
        
        if (data.Time > 0 && _musicDictionary.TryGetValue(data.CurrentMusic, out var instance))
        {
            instance.setTimelinePosition(data.Time);
        }

        if (data.Region > 0)
        {
            UpdateRegionParam(data.Region);
        }

        if (data.IsPaused)
        {
            Pause();
        }
    }

    /// <summary>
    /// Writes a global parameter on the studio system, not on the current instance.
    /// </summary>
    public void SetParameter(float newValue, string parameterName)
    {
        RuntimeManager.StudioSystem.setParameterByName(name: parameterName, value: newValue);
    }
    
    /// <summary>
    /// Returns the current value, not the final one. Failures are logged as warnings rather than
    /// thrown.
    /// </summary>
    public float GetParameter(string parameterName)
    {
        float currentValue = 0f;

        var result = RuntimeManager.StudioSystem.getParameterByName(parameterName, out currentValue, out var finalValue);
        if (result != FMOD.RESULT.OK)
        {
            Debug.LogWarning($"Failed to get FMOD global param '{parameterName}': {result}");
        }

        return currentValue;
    }
    
    [Serializable]
    public struct State
    {
        public Music CurrentMusic;
        public int Time;
        public Region Region;
        public bool IsPaused;
    }
    
    public enum Region
    {
        INTRO,
        OUTRO,
        ARENA,
        SLOW1,
        SLOW2,
        SLOW3,
        /// <summary>
        /// The numeric value of each member is sent as the REGION parameter, starting with INTRO at
        /// 0.
        /// </summary>
        SLOW4
    }
}
