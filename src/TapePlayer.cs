/*
 * Starts an FMOD instance of the set tape event and polls it each frame; once it stops by itself,
 * the instance is released and TapeFinished fires. Replaying or destroying stops and releases the
 * current instance first.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Plays one audio tape event. TapeFinished is raised when the tape ends by itself, not when it is
/// force-stopped.
/// </summary>
public class TapePlayer : MonoBehaviour
{
    [EventRef, SerializeField] private string tapeEvent = "";

    public UnityEvent TapeFinished = new UnityEvent();

    private EventInstance _instance;
    private bool _isPlaying;

    public void PlayAudioTape()
    {
        ForceStopAudioTape();
        if (string.IsNullOrEmpty(tapeEvent))
        {
            return;
        }

        _instance = RuntimeManager.CreateInstance(tapeEvent);
        _instance.start();
        _isPlaying = true;
    }

    public void ForceStopAudioTape()
    {
        // Cleared before the validity check, so Update stops polling even when there is no
        // instance to stop.
        _isPlaying = false;
        if (!_instance.isValid())
        {
            return;
        }

        _instance.stop(STOP_MODE.IMMEDIATE);
        _instance.release();
    }

    private void Update()
    {
        if (!_isPlaying)
        {
            return;
        }

        _instance.getPlaybackState(out PLAYBACK_STATE state);
        if (state != PLAYBACK_STATE.STOPPED)
        {
            return;
        }

        // Cleared first, so each play raises TapeFinished once.
        _isPlaying = false;
        _instance.release();
        TapeFinished.Invoke();
    }

    private void OnDestroy()
    {
        ForceStopAudioTape();
    }
}
