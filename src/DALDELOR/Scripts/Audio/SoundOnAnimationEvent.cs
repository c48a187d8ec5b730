/*
 * Plays the FMOD event named by its string argument as a one-shot attached to this GameObject
 * through GameSounds.
 */
using UnityEngine;

namespace DALDELOR.Scripts.Audio
{
    public class SoundOnAnimationEvent : MonoBehaviour
    {
        public void PlayAnimationSound(string soundToPlay)
        {
            GameSounds.Instance.PlayOneShotAttached(soundToPlay, attachedTo: this.gameObject);
        }
    }
}
