/*
 * Exposes music, tape playback and FMOD sound calls as simple public methods that forward to the
 * GameMusic and GameSounds singletons and to the injected subtitles. The dead-fish methods keep
 * one reusable looping instance attached to the object tagged deadFish_1, and fire one-shots
 * attached to the object tagged deadFish_2.
 */
using FMOD.Studio;
using NaughtyAttributes;
using UnityEngine;
using Zenject;
using static Video.Subtitles;

public class PPRHD_MusicProxy : MonoBehaviour
{
    [Inject] private Video.Subtitles _subtitles;
    [Inject] private GameSounds _sounds;

    private FMOD.Studio.EventInstance deadFishSound;


    /// <summary>
    /// Music is stopped first, then the clip plays and its subtitles are shown.
    /// </summary>
    public void PlayAudioTape(AudioSource target)
    {
        StopMusic();
        target.Play();
        _subtitles.Show(target);
    }


    public void StopMusic()
    {
        GameMusic.Instance.Stop();
    }

    public void UpdateRegionParam(GameMusic.Region value)
    {
        GameMusic.Instance.UpdateRegionParam(value);
    }

    /// <summary>
    /// Plays at the world origin, not at this object.
    /// </summary>
    public void PlaySound(string FmodEventName)
    {
        GameSounds.Instance.PlayOneShot(FmodEventName, Vector3.zero);
    }

    public void PlaySoundAtPosition(string FmodEventName, Transform transform)
    {
        GameSounds.Instance.PlayOneShot(FmodEventName, transform.position);
    }
    /// <summary>
    /// The instance is created on the first call, or whenever it is invalid. Later calls restart
    /// the same instance. An object tagged deadFish_1 must exist.
    /// </summary>
    public void StartDeadFishSound()
    {

        if (!deadFishSound.isValid())
        {
            deadFishSound = GameSounds.Instance.CreateInstanceAndAttachToObject("event:/SFX/Enemies/MeatlakeBigFish/UnderwaterMovement",
            GameObject.FindGameObjectWithTag("deadFish_1").transform);

        }
        deadFishSound.start();
    }

    public void StopDeadFishSound()
    {
        // The sound fades out, and the instance is kept so StartDeadFishSound can start it again.
        deadFishSound.stop(STOP_MODE.ALLOWFADEOUT);
    }

    /// <summary>
    /// Looks up deadFish_2 for each sound. Each call adds new attached one-shots.
    /// </summary>
    public void StartDeadFishChaseSounds()
    {
        GameSounds.Instance.PlayOneShotAttached("event:/SFX/Enemies/MeatLakeBigFish/ScreamLoop",
            GameObject.FindGameObjectWithTag("deadFish_2").gameObject);
        GameSounds.Instance.PlayOneShotAttached("event:/SFX/Enemies/MeatLakeBigFish/ChaseWaterMoveLoop", GameObject.FindGameObjectWithTag("deadFish_2").gameObject);

    }

    public void StartDeadFishChaseSoundsFinal()
    {
        GameSounds.Instance.PlayOneShotAttached("event:/SFX/Enemies/MeatLakeBigFish/FinalScreamLoop",
            GameObject.FindGameObjectWithTag("deadFish_2").gameObject);
    }
}
