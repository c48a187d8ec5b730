/*
 * Plays a muzzle particle system on each successful shot by listening to OnFire while enabled.
 * Awake caches the FirearmBase on the same GameObject before OnEnable subscribes, so that
 * component must be present.
 */
using UnityEngine;

namespace DALDELOR.Scripts.Firearms
{
    public class FirearmMuzzleEffects : MonoBehaviour
    {
        [SerializeField] private ParticleSystem shootParticle;
        private FirearmBase firearm;

        public void PlayShootEffect()
        {
            shootParticle.Play();
        }

        private void Awake()
        {
            firearm = GetComponent<FirearmBase>();
        }

        private void OnEnable()
        {
            firearm.OnFire.AddListener(PlayShootEffect, false);
        }

        private void OnDisable()
        {
            firearm.OnFire.RemoveListener(PlayShootEffect);
        }
    }
}
