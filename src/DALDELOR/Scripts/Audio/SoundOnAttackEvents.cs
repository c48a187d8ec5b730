/*
 * Holds five FMOD event paths for melee, shooting and ability attacks, with separate warning
 * sounds for melee and ability. Each method plays exactly one of them as a one-shot attached to
 * this GameObject through the GameSounds singleton. Each method reads only its own field, so an
 * attack whose path is left empty passes that empty string to GameSounds unchanged.
 */
using UnityEngine;

namespace DALDELOR.Scripts.Audio
{
    public class SoundOnAttackEvents : MonoBehaviour
    {
        [FMODUnity.EventRef, SerializeField] private string warnMeleeSound = "";
        [FMODUnity.EventRef, SerializeField] private string meleeSound = "";
        [FMODUnity.EventRef, SerializeField] private string shootSound = "";
        [FMODUnity.EventRef, SerializeField] private string warnAbilitySound = "";
        [FMODUnity.EventRef, SerializeField] private string abilitySound = "";

        // Start is called once before the first execution of Update after the MonoBehaviour is created
        void Start()
        {
        }

        private void PlayMeleeWarnSound()
        {
            GameSounds.Instance.PlayOneShotAttached(warnMeleeSound, attachedTo: this.gameObject);
        }

        private void PlayMeleeSound()
        {
            GameSounds.Instance.PlayOneShotAttached(meleeSound, attachedTo: this.gameObject);
        }

        private void PlayShootSound()
        {
            GameSounds.Instance.PlayOneShotAttached(shootSound, attachedTo: this.gameObject);
        }

        private void PlayAbilityWarnSound()
        {
            GameSounds.Instance.PlayOneShotAttached(warnAbilitySound, attachedTo: this.gameObject);
        }

        private void PlayAbilitySound()
        {
            GameSounds.Instance.PlayOneShotAttached(abilitySound, attachedTo: this.gameObject);
        }
    }
}
