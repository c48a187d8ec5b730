/*
 * Fades a Light by how many fire sources are active, with Perlin-noise flicker on top. GetOrCreate
 * reuses an instance already under the parent or instantiates the prefab there. AddSource and
 * RemoveSource adjust a count that Update smooths into a level from 0 to 1, which scales the
 * intensity captured in Awake.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class PPRHD_PlayerFireLight : MonoBehaviour
{
    [Header("Flicker")]
    [Range(0, 1)] public float FlickerAmount = 0.25f;
    public float FlickerSpeed = 8f;
    public float FadeInTime = 0.15f;
    public float FadeOutTime = 1.2f;
    public float ExtinguishFadeOutTime = 0.15f;
    private Light _light;
    private float _maxIntensity;
    private float _level;
    private float _velocity;
    private int _sources;
    private float _noiseSeed;
    private bool _extinguished;

    public static PPRHD_PlayerFireLight GetOrCreate(GameObject prefab, Transform parent, Vector3 localPosition)
    {
        var light = parent.GetComponentInChildren<PPRHD_PlayerFireLight>(true);
        if (!light)
        {
            var newLight = Instantiate(prefab, parent);
            if (!newLight.TryGetComponent(out light))
            {
                light = newLight.AddComponent<PPRHD_PlayerFireLight>();
            }
        }

        light.transform.localPosition = localPosition;
        light.transform.localRotation = Quaternion.identity;
        return light;
    }

    void Awake()
    {
        _light = GetComponent<Light>();
        // The authored intensity becomes the peak, and the light starts dark and disabled.
        _maxIntensity = _light.intensity;
        _noiseSeed = Random.value * 100;
        _light.intensity = 0;
        _light.enabled = false;
    }

    public void AddSource()
    {
        _sources++;
        _extinguished = false;
        _light.enabled = true;
    }

    public void RemoveSource(bool extinguished = false)
    {
        // The count stays at zero when RemoveSource is called with no sources left.
        _sources = Mathf.Max(0, _sources - 1);
        _extinguished = extinguished;
    }

    void Update()
    {
        bool active = _sources > 0;
        if (!active && !_light.enabled)
        {
            return;
        }

        // Only an extinguish with no sources left uses the short fade on unscaled time. That lets
        // it finish while time is slowed or stopped.
        bool extinguishFadeOut = !active && _extinguished;
        _level = Mathf.SmoothDamp(
            _level,
            active ? 1f : 0f,
            ref _velocity,
            active ? FadeInTime : (extinguishFadeOut ? ExtinguishFadeOutTime : FadeOutTime),
            Mathf.Infinity,
            extinguishFadeOut ? Time.unscaledDeltaTime : Time.deltaTime);

        // Below 0.001 the level snaps to zero and the light is disabled, so the early return skips
        // later frames.
        if (!active && _level < 0.001f)
        {
            _level = 0;
            _velocity = 0;
            _light.intensity = 0;
            _light.enabled = false;
            return;
        }

        // Perlin noise of about 0..1 is mapped to -1..1. With FlickerAmount 0.25 the intensity
        // swings roughly ±25% around peak × level.
        float noise = Mathf.PerlinNoise(_noiseSeed, Time.time * FlickerSpeed) * 2f - 1f;
        _light.intensity = _maxIntensity * _level * (1f + noise * FlickerAmount);
    }
}
