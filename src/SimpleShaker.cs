using System.Collections;
using UnityEngine;

/// <summary>
/// Simple and unique shake script, use it on PlayerCamera in FPS games, randomization seed included.
/// </summary>
public class SimpleShaker : MonoBehaviour
{
    // The object to shake. If none is set, defaults to this transform.
    public Transform target;

    // Set all direction multipliers to zero to freeze one or more axes.
    [Header("Position")] public Vector3 directionMultiplier = new Vector3(1, 1, 0);

    public float shakeMagnitude = 0.005f; // in meters

    [Header("Rotation")] public bool shakeRotation;

    public Vector3 rotationDirectionMultiplier = new Vector3(1, 1, 1);
    public float rotationMagnitude = 1f; // in degrees multiplied by shakeMagnitude.

    [Header("Scale")] public bool shakeScale;

    public Vector3 scaleDirectionMultiplier = new Vector3(1, 1, 1);
    public float scaleMagnitude = 0.05f; // Scale is a percentage of the initial scale.
    public bool uniformScale; // Enable this to make all axes share the same scale.

    [Header("Common")] public float shakeFrequency = 30;

    // Shake intensity multiplier. Scales position, rotation and scale.
    public float multiplier = 1f;
    /// <summary>
    /// Starting at 0 keeps the target still until a trigger raises the multiplier.
    /// </summary>
    public bool startZeroMp = true;
    public bool ignoreTimeScale;

    [Header("Stop Motion")] public bool StopMotionEffect; // Like 2077
    public float stopMotionFps = 8f;

    [Header("Random Seed")] public int randomSeed;
    public bool randomizeSeedOnStart = true;

    Vector3 initialPosition;
    Quaternion initialRotation;
    Vector3 initialScale;

    private Coroutine shakeCoroutine;

    /// <summary>
    /// Simple initialization for two things
    /// We need to set the random seed and to store the original position/ rotation of objects
    /// I keep the code quite compact too.
    /// </summary>
    void Start()
    {
        if (target == null)
            target = transform;

        initialPosition = target.localPosition;
        initialRotation = target.localRotation;
        initialScale = target.localScale;

        if (startZeroMp)
            multiplier = 0f;

        //I'm using perlin noise as it's a very simple to use and easily controllable random number generator
        //the number is so big because perlin noise behaves identically at integral locations. Large numbers reduce perceptual
        //repetition.
        InitializeSeed();
    }

    void InitializeSeed()
    {
        if (randomizeSeedOnStart)
        {
            // Range excludes int.MaxValue.
            randomSeed = Random.Range(int.MinValue, int.MaxValue);
        }

        // Preserve Unity's global RNG state.
        var prevState = Random.state;

        // Initialize deterministic state from seed.
        Random.InitState(randomSeed);

        // Offsets carry seed into Perlin sampling space.
        seedOffset = RandomSeedVector();
        // The same randomSeed always gives the same three offsets, because the state is seeded
        // just before sampling.
        seedOffsetRot = RandomSeedVector();
        seedOffsetScale = RandomSeedVector();

        // Restore original RNG state to avoid global side effects.
        Random.state = prevState;
    }

    // Large random offset creates decorrelated Perlin fields per axis.
    static Vector3 RandomSeedVector()
    {
        return new Vector3(
            Random.Range(-10000f, 10000f),
            Random.Range(-10000f, 10000f),
            Random.Range(-10000f, 10000f)
        );
    }

    /// <summary>
    /// Sample 2D Perlin noise over x/z with per-axis time offsets.
    /// dirMul controls which axes are dynamic and how strongly.
    /// Returns values in [-dirMul, dirMul] per component.
    /// </summary>
    static Vector3 SampleNoise(float t, Vector3 seed, Vector3 dirMul)
    {
        // Perlin output 0..1 maps to -1..1. Each axis uses a different fixed row or column so the
        // axes differ.
        float nx = (Mathf.PerlinNoise(t + seed.x, 0f) * 2f - 1f) * dirMul.x;
        float ny = (Mathf.PerlinNoise(0f, t + seed.y) * 2f - 1f) * dirMul.y;
        float nz = (Mathf.PerlinNoise(t + seed.z, 1f) * 2f - 1f) * dirMul.z;
        return new Vector3(nx, ny, nz);
    }

    // Seed offsets for each sampled field.
    Vector3 seedOffset;
    Vector3 seedOffsetRot;
    Vector3 seedOffsetScale;

    /// <summary>
    /// Drive target transform each frame using noise + amplitude multiplier.
    /// </summary>
    void Update()
    {
        float elapsedTime = ignoreTimeScale ? Time.unscaledTime : Time.time;

        // Optional stop-motion quantization of shake time.
        if (StopMotionEffect && stopMotionFps > 0f)
        {
            float frameTime = 1f / stopMotionFps;
            // Example: at 8 fps frameTime is 0.125, so time 1.3 becomes 1.25 and the pose holds
            // for each step.
            elapsedTime = Mathf.Floor(elapsedTime / frameTime) * frameTime;
        }

        // Shared sampling time for position/rotation smoothness.
        float t = elapsedTime * shakeFrequency;

        // --- Position (axes weighted by directionMultiplier) ---
        Vector3 posNoise = SampleNoise(t, seedOffset, directionMultiplier);
        Vector3 localOffset = posNoise * (shakeMagnitude * multiplier);
        // The offset is rotated by the starting rotation so it follows the target's own axes.
        // Position is written every frame, which overrides other position changes.
        target.localPosition = initialPosition + initialRotation * localOffset;

        // --- Rotation (axes weighted by rotationDirectionMultiplier) ---
        if (shakeRotation)
        {
            Vector3 rotNoise = SampleNoise(t, seedOffsetRot, rotationDirectionMultiplier);
            // Example: rotationMagnitude 1 and multiplier 2 give up to 2 degrees per axis.
            target.localRotation = initialRotation * Quaternion.Euler(rotNoise * (rotationMagnitude * multiplier));
        }

        // --- Scale (uniform collapses all axes to one dimension in [-1,1]) ---
        if (shakeScale)
        {
            Vector3 scaleNoise;
            if (uniformScale)
            {
                // One sample drives all axes, so only the direction multipliers make them differ.
                float uniform = Mathf.PerlinNoise(t + seedOffsetScale.x, seedOffsetScale.y) * 2f - 1f;
                scaleNoise = new Vector3(
                    uniform * scaleDirectionMultiplier.x,
                    uniform * scaleDirectionMultiplier.y,
                    uniform * scaleDirectionMultiplier.z
                );
            }
            else
            {
                scaleNoise = SampleNoise(t, seedOffsetScale, scaleDirectionMultiplier);
            }

            // Example: scaleMagnitude 0.05, multiplier 1 and noise 1 make that axis 5% larger than
            // its starting scale.
            target.localScale = initialScale + Vector3.Scale(initialScale, scaleNoise * (scaleMagnitude * multiplier));
        }
    }

    // Restore initial pose when component is disabled to avoid baked offsets.
    void OnDisable()
    {
        if (target == null) return;
        target.localPosition = initialPosition;
        // Rotation and scale are restored only if they were being driven.
        if (shakeRotation) target.localRotation = initialRotation;
        if (shakeScale) target.localScale = initialScale;
    }

    public void TriggerShakeSimple(float shakeAmount = 1f)
    {
        TriggerShakeCustom(shakeAmount, 0.1f, 0.5f);
    }

    /// <summary>
    /// Restarts the decay and adds increaseAmount to the current multiplier, so triggers stack.
    /// Example: 0.6 mid-decay plus 1 becomes 1.6, then fades to 0.
    /// </summary>
    public void TriggerShakeCustom(float increaseAmount, float holdDuration = 0.1f, float decreaseDuration = 0.5f)
    {
        if (shakeCoroutine != null)
        {
            StopCoroutine(shakeCoroutine);
        }
        shakeCoroutine = StartCoroutine(ShakeRoutine(increaseAmount, holdDuration, decreaseDuration));
    }

    private IEnumerator ShakeRoutine(float increaseAmount, float holdDuration, float decreaseDuration)
    {
        multiplier += increaseAmount;

        // The hold and the decay use scaled time whatever ignoreTimeScale is set to.
        yield return new WaitForSeconds(holdDuration);

        float elapsedTime = 0f;
        float initialMultiplier = multiplier;

        while (elapsedTime < decreaseDuration)
        {
            elapsedTime += Time.deltaTime;
            multiplier = Mathf.Lerp(initialMultiplier, 0f, elapsedTime / decreaseDuration);
            yield return null;
        }

        // Always ends at 0, even when decreaseDuration is 0 or less and the loop is skipped.
        multiplier = 0f;
        shakeCoroutine = null;
    }
}
