/*
 * Plays the configured event as an attached one-shot only when relative collision speed is over 2,
 * so a hit at 1.5 is silent and one at 3 plays.
 */
using UnityEngine;

namespace DALDELOR.Scripts.Audio
{
    public class SoundOnCollision : MonoBehaviour
    {
        [FMODUnity.EventRef, SerializeField] private string collisionSound = "";

        private void OnCollisionEnter(Collision other)
        {
            if (other.relativeVelocity.magnitude > 2f) PlaySound();
        }

        private void PlaySound() => GameSounds.Instance.PlayOneShotAttached(collisionSound, attachedTo: this.gameObject);
    }
}
