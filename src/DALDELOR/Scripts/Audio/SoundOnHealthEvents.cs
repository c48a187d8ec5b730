using UnityEngine;

namespace DALDELOR.Scripts.Audio
{
    public class SoundOnHealthEvents : MonoBehaviour
    {
        [FMODUnity.EventRef,SerializeField]
        private string hitSound = "";

        [FMODUnity.EventRef, SerializeField]
        private string deathSound = "";

        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {
        }

        /// <summary>
        /// Plays the same hit sound whatever the damage, position, force or attacker.
        /// </summary>
        private void PlaySoundOnHit(float damage,Vector3 pos, Vector3 force, GameObject attacker)
        {
            GameSounds.Instance.PlayOneShotAttached(hitSound, attachedTo: this.gameObject);
        }

        private void PlaySoundOnDeath()
        {
            GameSounds.Instance.PlayOneShotAttached(deathSound, attachedTo: this.gameObject);
        }
    }
}
