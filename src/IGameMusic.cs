/*
 * Contract for the music player. It plays a track from the Music enum and can override it
 * temporarily and later stop the override. It also pauses and resumes, sets or reads named FMOD
 * parameters, and saves or restores its state as GameMusic.State. The current track is observable
 * through CurrentMusic.
 */
using System;
using UniRx;
using Object = UnityEngine.Object;


public interface IGameMusic
{
    IReadOnlyReactiveProperty<Music> CurrentMusic { get; }

    bool IsOverridden { get; }

    void AssignMusicInstance(Music music, string path);

    void Play(Music music);

    void PlayOverride(Music music);

    void StopOverride();

    void RegisterExternalMusic(FMOD.Studio.EventInstance instance);

    void Stop();

    void ForceStop();

    void Pause();

    void Resume();

    void UpdateRegionParam(GameMusic.Region region);

    void UpdateIntenceParam(float intence);

    void UpdateAmbientifyParam(float ambientify);

    GameMusic.State Save();

    void Load(GameMusic.State data);

    void SetParameter(float newValue, string parameterName);

    float GetParameter(string parameterName);
}
