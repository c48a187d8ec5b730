using UnityEngine;

/// <summary>
/// Parry blast rendered as a sphere mesh with an unlit shader color:
/// the root keeps an unscaled transform so the particle bursts keep
/// their size, the sphere child scales and fades itself over the lifetime.
/// </summary>
[DisallowMultipleComponent]
public class MELDEVO_ParryBlastSphere : MonoBehaviour
{
    [SerializeField]
    private MeshRenderer _renderer;

    [Tooltip("part of the radius the sphere starts from, the bursts leave the sphere at this size")]
    [SerializeField]
    private float _startScale = 0.6f;

    [SerializeField]
    private float _lifetime = 0.35f;

    [Tooltip("child with the sphere mesh, the root stays unscaled so the bursts keep their size")]
    [SerializeField]
    private Transform _sphere;

    [Tooltip("particle bursts that fly off the sphere surface, tinted like the sphere")]
    [SerializeField]
    private ParticleSystem[] _bursts = new ParticleSystem[0];

    [Tooltip("blast radius the burst speeds are tuned for, other radii scale the speed")]
    [SerializeField]
    private float _burstRadiusRef = 4.5f;

    [Tooltip("how much of white is mixed into the brighter burst color")]
    [SerializeField]
    private float _burstWhiten = 0.5f;

    private MaterialPropertyBlock _block;
    private Color _color;
    private float _radius = 1f;
    private float _age;
    private float _dieAt;

    private static readonly int UnlitColor = Shader.PropertyToID("_UnlitColor");

    /// <summary>Starts the blast, growing from the start scale to full radius over its lifetime.</summary>
    /// tint replaces the shader color (keeping its alpha) when its alpha is above zero.
    public void Play(float radius, Color tint = default)
    {
        // A tint with zero alpha, the default included, keeps the material color. The material
        // alpha is always kept, so the fade starts from it.
        if (tint.a > 0f)
        {
            float alpha = _color.a;
            _color = tint;
            _color.a = alpha;
        }

        _radius = radius;
        _age = 0f;
        // The lifetime covers the sphere only. The bursts below can push the destroy time later
        // but never earlier.
        _dieAt = _lifetime;

        Color bright = _color;
        bright.a = 1f;
        // Each burst particle starts at a random color between the opaque sphere color and a
        // whitened copy of it.
        Color burst = Color.Lerp(bright, Color.white, _burstWhiten);

        foreach (ParticleSystem system in _bursts)
        {
            if (!system)
            {
                continue;
            }
            var main = system.main;
            main.startColor = new ParticleSystem.MinMaxGradient(bright, burst);
            // Example: radius 9 with the reference of 4.5 doubles the burst speed, so bursts reach
            // twice as far.
            main.startSpeedMultiplier *= radius / _burstRadiusRef;
            var shapeModule = system.shape;
            // Bursts leave from the sphere's starting size, which is radius times the start scale.
            shapeModule.radius = radius * _startScale;
            system.Play();
            // Keeps the object alive until the last burst particle can have died: emission
            // duration plus the longest start lifetime.
            _dieAt = Mathf.Max(_dieAt, main.duration + main.startLifetime.constantMax);
        }

        Apply();
    }

    private void Awake()
    {
        //the mesh child is the sphere body, the root GameObject is only a particle holder
        if (!_renderer)
        {
            _renderer = GetComponentInChildren<MeshRenderer>();
        }
        if (!_sphere)
        {
            _sphere = _renderer.transform;
        }

        _block = new MaterialPropertyBlock();
        _color = _renderer.sharedMaterial.GetColor(UnlitColor);
    }

    private void Update()
    {
        _age += Time.deltaTime;
        if (_age >= _dieAt)
        {
            Destroy(gameObject);
            return;
        }

        Apply();
    }

    /// <summary>Sphere grows fast, fades over the lifetime and hides once done.</summary>
    private void Apply()
    {
        // Age keeps running past the lifetime while bursts play. The clamp holds t at 1, which
        // keeps the sphere hidden.
        float t = Mathf.Clamp01(_age / _lifetime);
        _renderer.enabled = t < 1f;
        if (t >= 1f)
        {
            return;
        }

        // Ease-out curve: at t 0.5 eased is 0.75, so most of the growth happens early.
        float eased = 1f - (1f - t) * (1f - t);
        // Doubled so the radius becomes the diameter scale. Example: radius 4.5 and start scale
        // 0.6 grow from 5.4 to 9.
        _sphere.localScale = Vector3.one * (2f * _radius * Mathf.Lerp(_startScale, 1f, eased));
        Color c = _color;
        // Alpha falls linearly to zero at the end of the lifetime.
        c.a *= 1f - t;
        _block.SetColor(UnlitColor, c);
        _renderer.SetPropertyBlock(_block);
    }
}
