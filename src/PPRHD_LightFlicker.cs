/*
 * Drives a Light, found on this object or its children, through random on/off flicker cycles set
 * by a preset. Each state is mirrored on a lamp material's emissive colour, and a spark sound can
 * play when the light goes dark. OnEnable and Start launch the endless Flicker coroutine, while
 * Restore and OnDisable stop it and leave the light on. IncreaseIntensity and DecreaseIntensity
 * separately lerp the light's intensity toward fixed targets over a given time.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Utils;
using UnityEngine;

public class PPRHD_LightFlicker : BaseBehaviour
{
    public float startDelay;
    public PPRHD_LightFlickerPreset LightFlickerPreset;
    
    public bool flickerOnStart = true;

    [Header("IntensityChange")]
    public float IntensityChangeIncrease = 300;
    public float IntensityChangeDecrease;

    private Light _light;
    private Coroutine FlickerCorotutine;
    
    public Renderer LampRenderer;
    public int MaterialNumber;
    private Color emissionColorOnStart;
    
    private Color _ogColor;
    private float _ogIntensity;

    protected override void Construct()
    {
        base.Construct();

        // This prefers a Light on this object and falls back to one in children; every other
        // method uses _light directly.
        if (!TryGetComponent(out _light))
        {
            _light = GetComponentInChildren<Light>();
        }
    }

    private void Start()
    {
        // OnEnable runs before Start, so when it has already started the flicker, the null check
        // stops a second coroutine here.
        if (flickerOnStart && LightFlickerPreset != null && FlickerCorotutine == null)
            FlickerCorotutine = StartCoroutine(Flicker());

        if(LampRenderer)
            emissionColorOnStart = LampRenderer.materials[MaterialNumber].GetColor("_EmissiveColor");

        // Restore puts back this colour and intensity after flicker recolouring or intensity
        // ramps.
        _ogColor = _light.color;
        _ogIntensity = _light.intensity;
    }

    public void Restore()
    {
        if(FlickerCorotutine != null)
            StopCoroutine(FlickerCorotutine);

        _light.enabled = true;
        _light.color = _ogColor;
        _light.intensity = _ogIntensity;
        
        if(LampRenderer)
            LampRenderer.materials[MaterialNumber].SetColor("_EmissiveColor", Color.white);// Has to be white because idk how to deal with multiple colour defenitions on editor time
    }

    IEnumerator Flicker()
    {
        yield return new WaitForSeconds(startDelay);

        while (true)
        {
            _light.enabled = true;
            // Preset times are milliseconds, and dividing by 1000 gives seconds: a pick of 250
            // waits 0.25 s.
            yield return new WaitForSeconds(Random.Range(LightFlickerPreset.minLightMs, LightFlickerPreset.maxLightMs) / 1000f);

            // The loop bound calls Random.Range again on every check, so the flick count is not
            // one fixed draw.
            for (int i = 0; i < Random.Range(LightFlickerPreset.minFlicks, LightFlickerPreset.maxFlicks); i++)
            {
                DisableLamp();
                yield return new WaitForSeconds(Random.Range(LightFlickerPreset.minDarkMs, LightFlickerPreset.maxDarkMs) / 1000f);
                EnableLamp();
                // When the preset has colours, each flick picks one of them; otherwise the colour
                // stays as it was.
                if(LightFlickerPreset.Colors.Count > 0)
                    _light.color = RandomUtil.NextItem(LightFlickerPreset.Colors);

                yield return new WaitForSeconds(Random.Range(LightFlickerPreset.minFlickMs, LightFlickerPreset.maxFlickMs) / 1000f);
            }
        }
    }

    public void EnableLamp()
    {
        _light.enabled = true;
        
        if(LampRenderer)
            LampRenderer.materials[MaterialNumber].SetColor("_EmissiveColor", emissionColorOnStart);
    }

    public void DisableLamp()
    {
        _light.enabled = false;
        if(LightFlickerPreset.playSound)
            GameSounds.Instance.PlayOneShot("event:/SFX/Level/Electricity/ElectricSpark", transform.position, 
            false
            );
        
        
        if(LampRenderer)
            LampRenderer.materials[MaterialNumber].SetColor("_EmissiveColor", Color.black);
    }


    /// <summary>
    /// This is the ramp duration, shared by all ramps and read every frame, so a later
    /// Increase/Decrease call also changes the length of a ramp already running.
    /// </summary>
    private float _timeIntencityChange = 1;
    public void IncreaseIntensity(float time)
    {
        _timeIntencityChange = time;
        StartCoroutine(ChangeLightIntensity(_light.intensity, IntensityChangeIncrease));
    }

    public void DecreaseIntensity(float time)
    {
        _timeIntencityChange = time;
        StartCoroutine(ChangeLightIntensity(_light.intensity, IntensityChangeDecrease));
    }

    private IEnumerator ChangeLightIntensity(float startIntensity, float newIntensity)
    {
        float elapsedTime = 0;

        while (elapsedTime < _timeIntencityChange)
        {
            elapsedTime += Time.deltaTime;

            // The fraction rises from near 0 to 1 or past it: a duration of 2 at 0.5 s elapsed
            // gives 0.25. Lerp clamps the fraction, and the line after the loop sets the exact
            // target.
            _light.intensity = Mathf.Lerp(startIntensity, newIntensity, elapsedTime / _timeIntencityChange);

            yield return null;
        }

        _light.intensity = newIntensity;
    }

    private void OnDisable()
    {
        if(FlickerCorotutine != null)
            StopCoroutine(FlickerCorotutine);
        // Turning the light on here keeps it from staying dark when disabled mid-flick.
        _light.enabled = true;
    }

    private void OnEnable()
    {
        // A preset alone decides this, independent of flickerOnStart, and it applies to the first
        // enable as well.
        if (LightFlickerPreset != null)
            FlickerCorotutine = StartCoroutine(Flicker());
    }
}
