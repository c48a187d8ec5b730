/*
 * Plays the hazard damage event as a one-shot attached to this GameObject through GameSounds. On
 * Start it caches the first PPRHD_HazardSurface found on this object or its parents.
 */
using UnityEngine;

namespace DALDELOR.Scripts.Audio
{
    public class SoundOnHazardEvents : MonoBehaviour
    {
        [FMODUnity.EventRef,SerializeField]
        private string hazardDamageSound = "";

        private PPRHD_HazardSurface hazardSurface;

        void Start()
        {
            hazardSurface = GetComponentInParent<PPRHD_HazardSurface>();
        }

        private void PlayHazardDamageSound()
        {
            GameSounds.Instance.PlayOneShotAttached(hazardDamageSound, attachedTo: this.gameObject);
        }
    }
}
