/*
 * Drives a meat blob's face. It sets the sprite material and animation for sleep, appearance, hit
 * and death, and plays matching FMOD sounds. born starts a delayed change that shows the normal
 * face and, by character, sends the owning meat object's bad or good energy signal. get_hit
 * briefly shows the hit material, and dead cancels both pending timers.
 */
using System;
using FMODUnity;
using DALDELOR.Scripts;
using UnityEngine;
using UnityTimer;

public class PPRHD_MeatFace : MonoBehaviour
{
    public enum character 
    {
        /// <summary>
        /// The no value has no case in born's switch, so it changes the face without sending any
        /// energy signal.
        /// </summary>
        evil, nice , no
    }
    public character face_character;
    Animator face_anim;
    Renderer face_sprite;

    public Material normal, Sleepy, Hit, Dead;

    //timer
    Timer changeTimer;
    Timer hitTimer;

    public PPRHD_Meat myMeatObject;

    void Awake()
    {
        face_anim= GetComponentInChildren<Animator>();
        // Takes the first Animator and first Renderer found on this object or its children.
        face_sprite = GetComponentInChildren<Renderer>();
    }

    void Start()
    {
        // Multiplies the scale already set by a random factor between 1 and 1.2, once per
        // instance.
        transform.localScale *= UnityEngine.Random.Range(1f, 1.2f);
    }

    public void born()
    {
        face_sprite.material = Sleepy;
        GameSounds.Instance.PlayOneShot("event:/SFX/Enemies/MeatBlob/FaceAppear", transform.position);
        // Only one born change is pending at a time; cancelling here stops an older timer from
        // overwriting this one.
        changeTimer?.Cancel();
        // Fires once after 2.5 s of scaled time. Passing this as owner ties the timer's life to
        // this component.
        changeTimer = Timer.Register(2.5f, delegate
        {
            if (this == null || transform == null)
                return; // this object was destroyed, do nothing
            GameSounds.Instance.PlayOneShot("event:/SFX/Enemies/MeatBlob/ChangeFace", transform.position);
            face_anim.SetTrigger("bornFirstTime");
            face_sprite.material = normal;
            switch (face_character)
            {
                case character.evil:
                    {
                        // The evil and nice cases need myMeatObject assigned; a null signal is
                        // skipped by the ?. operator.
                        myMeatObject.BadEnergyOn?.Dispatch();
                        GameSounds.Instance.PlayOneShot("event:/SFX/Enemies/Shotgun/Warn", transform.position);
                        break;
                    }

                case character.nice:
                    {
                        myMeatObject.GoodEnergyOn?.Dispatch();
                        GameSounds.Instance.PlayOneShot("event:/SFX/Enemies/Runner/Idle", transform.position);
                        break;
                    }
            }
        }, null, false, false, this);
    }

    public void get_hit()
    {
        face_anim.Play("get_hit");
        face_sprite.material = Hit;
        hitTimer?.Cancel();
        // Each hit restarts the 0.7 s window: hits at 0 s and 0.5 s restore the normal material at
        // 1.2 s.
        hitTimer = Timer.Register(0.7f, delegate { face_sprite.material = normal; });
    }
    public void dead()
    {
        // Cancelling both timers stops a pending callback from replacing the Dead material
        // afterwards.
        changeTimer?.Cancel();
        hitTimer?.Cancel();
        face_anim.Play("dead");
        face_sprite.material = Dead;
    }
}
