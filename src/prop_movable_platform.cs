/*
 * Moves a platform by tween when powered by meat power signals or by the manual calls, and can
 * send it back to where it started. power_on and power_off filter the power type through
 * good_power, bad_power and reverse_on_power_off. move_on turns move_direction into a local-space
 * direction with X and Z negated, then starts a coroutine. The coroutine plays the start sound,
 * waits delay, then tweens linearly over duration, with a loop sound while moving and an end sound
 * on arrival. One loop sound instance is shared by all moves.
 */
using System.Collections;
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

public class prop_movable_platform : MonoBehaviour
{
    public string PPRHD_mplatform_tag;
    public Vector3 move_direction;
    public float move_amount, delay;
    public bool good_power, bad_power, reverse_on_power_off;
    public float duration = 15f;
    [FMODUnity.EventRef]
    public string start_sound = "" , end_sound = "" , loop_sound = "";
    

    /// <summary>
    /// Measured from the current position, so forward moves stack: two moves of move_amount 2 end 4
    /// units from the start.
    /// </summary>
    Vector3 new_position;

    Mesh gizmo_mesh;
    /// <summary>
    /// Captured in Awake; a reverse move always returns here, however many forward moves came
    /// before.
    /// </summary>
    private Vector3 initial_pos;
    private Vector3 move_dir;
    private FMOD.Studio.EventInstance loopSoundInstance;

    void Awake()
    {
        initial_pos = transform.position;
        
    }

    private void play_loop_sound()
    {
        // Stops and releases any previous loop before starting a new one, so overlapping moves
        // keep a single loop instance.
        if (loopSoundInstance.isValid())
        {
            loopSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            loopSoundInstance.release();
        }
        loopSoundInstance = GameSounds.Instance.CreateInstanceAndAttachToObject(loop_sound, transform);
        loopSoundInstance.start();
    }

    private void play_end_sound()
    {
        loopSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT); 
        loopSoundInstance.release();
        if (end_sound != "") GameSounds.Instance.PlayOneShotAttached(end_sound, gameObject);
    }


    /// <summary>
    /// Moves forward only when the signal's power type is one this platform accepts.
    /// </summary>
    public void power_on(PPRHD_Meat.PPRHD_MeatPowerType pprhdMeatPowerType)
    {

        switch (pprhdMeatPowerType)
        {
            case PPRHD_Meat.PPRHD_MeatPowerType.good:
                if (good_power){move_on(true);}

                break;

            case PPRHD_Meat.PPRHD_MeatPowerType.bad:
                if (bad_power){move_on(true);}

                break;
        }


    }

    /// <summary>
    /// Reverses only when reverse_on_power_off is set and the power type is accepted.
    /// </summary>
    public void power_off(PPRHD_Meat.PPRHD_MeatPowerType pprhdMeatPowerType)
    {
        Debug.Log(name);
        switch (pprhdMeatPowerType)
        {
            case PPRHD_Meat.PPRHD_MeatPowerType.good:
                if (good_power && reverse_on_power_off){move_on(false);}

                break;

            case PPRHD_Meat.PPRHD_MeatPowerType.bad:
                if (bad_power && reverse_on_power_off){move_on(false);}

                break;
        }


    }


    void move_on(bool onwards)
    {
        // Converts the world direction into local space and normalises it, so move_amount is the
        // travel distance. X and Z are then negated, and the result is used as a world offset:
        // (1,0,0) on an unrotated platform becomes (-1,0,0).
        move_dir = transform.InverseTransformDirection(move_direction).normalized;
        move_dir.x *= -1f;
        move_dir.z *= -1;
        // Each call starts its own coroutine and tween; tweens already running are not stopped.
        StartCoroutine(move_platform(onwards));

    }


    IEnumerator move_platform(bool onwards)
    {
        if (start_sound != "") GameSounds.Instance.PlayOneShotAttached(start_sound, gameObject);
        // The start sound plays before the delay, so it leads the movement by delay seconds.
        yield return new WaitForSeconds(delay);
        if (onwards)
        {
            new_position = transform.position + (move_dir * move_amount);
            transform.DOMove(new_position, duration, false).SetEase(Ease.Linear)
            .OnStart(() => play_loop_sound())
            .OnComplete(() => play_end_sound());

        }
        else
        {

            transform.DOMove(initial_pos, duration, false).SetEase(Ease.Linear)
            .OnStart(() => play_loop_sound())
            .OnComplete(()=> play_end_sound());
        }

    }

    /// <summary>
    /// Manual forward and back moves use the same path as power signals, without any power-type
    /// filter.
    /// </summary>
    public void manual_move_up()
    {
        move_on(true);
    }
    public void manual_move_down()
    {
        move_on(false);
    }
}
