/*
 * Contract for sound through FMOD Studio. It plays one-shots by Sfx value or by event name, and
 * creates event instances that can be attached to components. It mutes and fades the Master, Sfx,
 * Music, UI and Random buses, and can stop every sound. Readiness is observable through
 * IsInitialized, and AllStopped is exposed as an event.
 */
using System;
using FMOD.Studio;
using UniRx;
using UnityEngine;


public interface IGameSounds
{
    IReadOnlyReactiveProperty<bool> IsInitialized { get; }

    bool IsPlayingAllowed { get; }

    event Action AllStopped;

    Bus Master { get; }

    Bus Sfx { get; }

    Bus Music { get; }

    Bus UI { get; }

    Bus Random { get; }

    void PlayOneShot(Sfx sfx, Vector3 position = default);

    void PlayOneShot(string eventName, Vector3 position = default, bool playerIsCenter = false);

    void PlayOneShotAttached(string path, GameObject attachedTo);

    void Mute(bool mute);

    void RestorePreviousMuteState();

    void SlowlyReduceBusVolume(Bus bus, float time);

    void SlowlyReduceBusVolumeRandom();

    void ReturnBusVolumeRandom();

    EventInstance CreateInstance(string path);

    /// <summary>
    /// The generic constraint limits attachment targets to Unity components.
    /// </summary>
    void AttachInstanceToObject<T>(EventInstance instance, T component) where T : Component;

    EventInstance CreateInstanceAndAttachToObject(string path, Component component);

    void StopAll();

    void RestartKilledEmitters();

    void PlayMaterialSound(Vector3 position, Vector3 direction = default, bool basic = true, float rayLenght = 1f);
}
