/*
 * Fades a fire particle effect in or out by animating the _AppearFactor float on its renderer's
 * material. It also switches the child hazard surface on or off when each fade begins. Each call
 * starts a coroutine that lerps from the current value to the goal over the given time, then sets
 * the goal exactly.
 */
using System.Collections;
using UnityEngine;

public class PPRHD_vfx_fire : MonoBehaviour
{
    private float IntensityChangeIncrease = 1f;
    /// <summary>
    /// Never assigned, so it stays 0 and DecreaseIntensity fades the effect to zero.
    /// </summary>
    private float IntensityChangeDecrease;

    private float _timeIntencityChange = 1f;

    private ParticleSystem _particleSystem;
    private ParticleSystemRenderer particleMaterial;
    private PPRHD_HazardSurface _hazardSurface;


    void Start()
    {
        if (_particleSystem == null)
        {
            _particleSystem = GetComponent<ParticleSystem>();
        }

        if (_particleSystem != null)
        {
            particleMaterial = _particleSystem.GetComponent<ParticleSystemRenderer>();
        }

        _hazardSurface = GetComponentInChildren<PPRHD_HazardSurface>();
    }

    public void IncreaseIntensity(float time)
    {
        _timeIntencityChange = time;

        _hazardSurface!.enabled = true;

        StartCoroutine(ChangeLightIntensity(particleMaterial.material.GetFloat("_AppearFactor"),
            IntensityChangeIncrease));
    }

    public void DecreaseIntensity(float time)
    {
        _timeIntencityChange = time;

        _hazardSurface!.enabled = false;

        StartCoroutine(ChangeLightIntensity(particleMaterial.material.GetFloat("_AppearFactor"),
            IntensityChangeDecrease));
    }

    private IEnumerator ChangeLightIntensity(float startIntensity, float newIntensity)
    {
        var elapsedTime = 0f;

        // The duration is read from the shared field on every frame. With time 0 the loop is
        // skipped and the final value applies at once. With time 2, going from 0.4 to 1, the value
        // is 0.7 after one second.
        while (elapsedTime < _timeIntencityChange)
        {
            elapsedTime += Time.deltaTime;

            particleMaterial.material.SetFloat("_AppearFactor",
                Mathf.Lerp(startIntensity, newIntensity, elapsedTime / _timeIntencityChange));

            yield return null;
        }

        particleMaterial.material.SetFloat("_AppearFactor", newIntensity);
    }
}
