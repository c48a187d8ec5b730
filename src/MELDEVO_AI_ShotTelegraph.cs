/*
 * Shows a flash on an anchor between it and the main camera, animated after a delay over a set
 * duration by curves for size, glow and spin, applied through a MaterialPropertyBlock. GetOrCreate
 * reuses a telegraph already under the anchor or instantiates a stopped one. Play arms the
 * component by enabling it; LateUpdate, which Unity calls only while it is enabled, advances the
 * clock, stays hidden during the delay and calls Stop at the end.
 */
using UnityEngine;

public class MELDEVO_AI_ShotTelegraph : MonoBehaviour
{
    [SerializeField] private MeshRenderer meshRenderer;
    [SerializeField] private float size = 1.65f;
    [SerializeField] private float spinDegrees = 180f;
    [SerializeField] private float cameraOffset = 0.35f;
    [SerializeField] private float growStartDistance = 12f;
    [SerializeField] private float maxDistanceScale = 2.5f;
    /// <summary>
    /// Rises past full size, dips, peaks again and falls to zero; the steep end tangents make it
    /// pop in and out.
    /// </summary>
    [SerializeField] private AnimationCurve scaleCurve = new AnimationCurve(
        new Keyframe(0f, 0f, 0f, 9f),
        new Keyframe(0.22f, 1.15f),
        new Keyframe(0.50f, 0.90f),
        new Keyframe(0.82f, 1.20f),
        new Keyframe(1f, 0f, -9f, 0f));
    [SerializeField] private AnimationCurve brightnessCurve = new AnimationCurve(
        new Keyframe(0f, 0.6f),
        new Keyframe(0.22f, 1.6f),
        new Keyframe(0.5f, 1f),
        new Keyframe(0.82f, 1.5f),
        new Keyframe(1f, 0.8f));
    [SerializeField] private AnimationCurve spinCurve = new AnimationCurve(
        new Keyframe(0f, 0f, 0f, 2.2f),
        new Keyframe(1f, 1f, 0.2f, 0f));

    private static readonly int GlowId = Shader.PropertyToID("_Glow");
    private static readonly int RotationId = Shader.PropertyToID("_Rotation");
    private static readonly int ColorId = Shader.PropertyToID("_Color");

    private MaterialPropertyBlock _block;
    private float _glow;
    private float _sizeMultiplier;
    private float _duration;
    private float _time;

    public static MELDEVO_AI_ShotTelegraph GetOrCreate(MELDEVO_AI_ShotTelegraph prefab, Transform anchor)
    {
        // Only direct children of the anchor are checked.
        for (int i = 0; i < anchor.childCount; i++)
        {
            if (anchor.GetChild(i).TryGetComponent(out MELDEVO_AI_ShotTelegraph telegraph))
                return telegraph;
        }

        MELDEVO_AI_ShotTelegraph newTelegraph = Instantiate(prefab, anchor);
        // Starts hidden and disabled until Play.
        newTelegraph.Stop();
        return newTelegraph;
    }

    public void Play(Color color, float sizeMultiplier, float delay, float duration)
    {
        if (_block == null)
            _block = new MaterialPropertyBlock();

        // The base glow is read from the shared material on each Play and then scaled by the
        // brightness curve.
        _glow = meshRenderer.sharedMaterial.GetFloat(GlowId);
        _block.SetColor(ColorId, color);
        _sizeMultiplier = sizeMultiplier;
        // The floor keeps the progress division away from zero.
        _duration = Mathf.Max(duration, 0.01f);
        // A negative start time makes the delay, e.g. delay 0.3 keeps LateUpdate returning early
        // for 0.3 s.
        _time = -delay;

        meshRenderer.enabled = false;
        enabled = true;
    }

    public void Stop()
    {
        enabled = false;
        meshRenderer.enabled = false;
    }

    private void LateUpdate()
    {
        _time += Time.deltaTime;

        if (_time < 0f)
            return;

        if (_time >= _duration)
        {
            Stop();
            return;
        }

        Camera camera = Camera.main;
        Transform anchor = transform.parent;

        // Without a main camera or parent it is hidden this frame, but its clock keeps running.
        if (camera == null || anchor == null)
        {
            meshRenderer.enabled = false;
            return;
        }

        float p = _time / _duration;

        Vector3 center = anchor.position;
        Vector3 toCamera = camera.transform.position - center;
        float distance = toCamera.magnitude;
        // Sits cameraOffset units from the anchor toward the camera, or on the anchor when the
        // camera is closer than that.
        transform.position = distance > cameraOffset
            ? center + toCamera * (cameraOffset / distance)
            : center;

        // Grows with distance past growStartDistance: 6 units gives 1, 24 gives 2, 60 is clamped
        // to 2.5.
        float proximity = Mathf.Clamp(distance / growStartDistance, 1f, maxDistanceScale);

        float worldSize = size * _sizeMultiplier * proximity *
                          Mathf.Max(scaleCurve.Evaluate(p), 0f);
        // Dividing by the parent's x scale keeps the world size as computed; the absolute value
        // and floor avoid a negative or zero divisor.
        float parentScale = Mathf.Max(Mathf.Abs(anchor.lossyScale.x), 0.0001f);
        transform.localScale = Vector3.one * (worldSize / parentScale);

        _block.SetFloat(GlowId, _glow * Mathf.Max(brightnessCurve.Evaluate(p), 0f));
        // Converted to radians for the shader.
        _block.SetFloat(RotationId, spinCurve.Evaluate(p) * spinDegrees * Mathf.Deg2Rad);
        meshRenderer.SetPropertyBlock(_block);
        meshRenderer.enabled = true;
    }
}
