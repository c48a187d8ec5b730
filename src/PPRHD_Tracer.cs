using DG.Tweening;
using UnityEngine;

/// <summary>
/// Awake re-reads the LineRenderer from this object, replacing any serialized reference.
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class PPRHD_Tracer : MonoBehaviour, IPoolablePPRHD
{
    [SerializeField] private LineRenderer _lineRenderer;

    [Header("Fade")]
    public float fadeDuration = 2;

    private float _fadeTimer = 0;
    private bool _isFading = false;

    // Gradients / original data
    private bool _usesGradient;
    private Gradient _originalGradient;
    private Color _originalStartColor;
    private Color _originalEndColor;

    // Work objects (reused each frame, no GC per frame)
    private Gradient _workGradient;
    private GradientColorKey[] _workColorKeys;
    private GradientAlphaKey[] _workAlphaKeys;

    private void Awake()
    {
        _lineRenderer = GetComponent<LineRenderer>();

        var g = _lineRenderer.colorGradient;
        // Gradient mode needs more than one colour key. Otherwise the start and end colours are
        // faded instead.
        _usesGradient = (g != null) && (g.colorKeys != null) && (g.colorKeys.Length > 1);

        if (_usesGradient)
        {
            // Cache original
            _originalGradient = new Gradient();
            // Originals are captured once in Awake, so colours set on the renderer later are
            // overwritten by every reset.
            _originalGradient.SetKeys(
                (GradientColorKey[])g.colorKeys.Clone(),
                (GradientAlphaKey[])g.alphaKeys.Clone()
            );

            // Prepare working gradient (initialized to original)
            _workGradient = new Gradient();
            _workColorKeys = (GradientColorKey[])g.colorKeys.Clone();
            _workAlphaKeys = (GradientAlphaKey[])g.alphaKeys.Clone();
        }
        else
        {
            // Cache original solid colors
            _originalStartColor = _lineRenderer.startColor;
            _originalEndColor   = _lineRenderer.endColor;
        }
    }

    private void OnEnable()
    {
        ResetVisuals();
    }

    private void Update()
    {
        // A fadeDuration of zero or less freezes the fade, and Update never releases the tracer.
        if (!_isFading || fadeDuration <= 0f) return;

        // _fadeTimer is progress from 0 to 1. With fadeDuration 2 at 60 fps, each frame adds about
        // 0.0083, finishing in 120 frames.
        _fadeTimer += Time.deltaTime / fadeDuration;
        float alpha = Mathf.Clamp01(_fadeTimer);

        if (_usesGradient)
        {
            var origColorKeys = _originalGradient.colorKeys;
            var origAlphaKeys = _originalGradient.alphaKeys;

            // Ensure working arrays match sizes
            if (_workColorKeys.Length != origColorKeys.Length)
                _workColorKeys = (GradientColorKey[])origColorKeys.Clone();
            if (_workAlphaKeys.Length != origAlphaKeys.Length)
                _workAlphaKeys = (GradientAlphaKey[])origAlphaKeys.Clone();

            // Dim color toward black by scaling RGB (keep alpha in color at 1, we will patch actual alpha via alpha keys)
            float colorScale = Mathf.Lerp(1f, 0f, alpha);

            // Update color keys (only RGB scaled; keep original times)
            for (int i = 0; i < origColorKeys.Length; i++)
            {
                var wk = _workColorKeys[i];
                var oc = origColorKeys[i].color;

                // Multiplying a Color also scales alpha, so the original alpha is restored here
                // and the alpha keys fade it instead.
                Color scaled = oc * colorScale; // RGB scale
                wk.color = new Color(scaled.r, scaled.g, scaled.b, oc.a); // preserve original color alpha here
                wk.time  = origColorKeys[i].time;
                _workColorKeys[i] = wk;
            }

            // Update alpha keys (fade alpha to 0)
            for (int i = 0; i < origAlphaKeys.Length; i++)
            {
                var wa = _workAlphaKeys[i];
                wa.alpha = Mathf.Lerp(origAlphaKeys[i].alpha, 0f, alpha);
                wa.time  = origAlphaKeys[i].time;
                _workAlphaKeys[i] = wa;
            }

            // Apply
            _workGradient.SetKeys(_workColorKeys, _workAlphaKeys);
            _lineRenderer.colorGradient = _workGradient;
        }
        else
        {
            // Solid start/end colors: scale RGB and fade alpha
            float colorScale = Mathf.Lerp(1f, 0f, alpha);

            Color start0 = _originalStartColor;
            start0.a = Mathf.Lerp(_originalStartColor.a, 0f, alpha);
            // Scaling the whole Color also scales the alpha just set, so solid lines fade as
            // (1−p)². Halfway through, an alpha of 1 is 0.25.
            start0 *= colorScale;

            Color end0 = _originalEndColor;
            end0.a = Mathf.Lerp(_originalEndColor.a, 0f, alpha);
            end0 *= colorScale;

            _lineRenderer.startColor = start0;
            _lineRenderer.endColor   = end0;
        }

        // Auto-deactivate when done
        if (alpha >= 1f)
        {
            _isFading = false;
            Release();
        }
    }

    /// <summary>
    /// Pooled objects go back through OnDespawned, and any other instance is destroyed.
    /// </summary>
    private void Release()
    {
        // Return to pool
        if (Pool.Instance && Pool.Instance.IsPooled(this.gameObject))
            OnDespawned();
        else
            Destroy(this.gameObject);
    }

    /// <summary>
    /// Calling this mid-fade restarts from full colour on the next frame, since every frame
    /// recomputes from the cached originals.
    /// </summary>
    public void StartFading()
    {
        _fadeTimer = 0f;
        _isFading = true;
    }

    /// <summary>
    /// State and colours are reset before Despawn, so a reused tracer starts unfaded, and OnEnable
    /// resets the colours again.
    /// </summary>
    public void OnDespawned()
    {
        // Matar tweens conectados a este LineRenderer o a este componente
        DOTween.Kill(_lineRenderer, complete: false);
        DOTween.Kill(this,          complete: false);

        // Por si hay Coroutines en ejecución (no hay en este código, pero por seguridad)
        StopAllCoroutines();

        // Reinicios de estado para evitar lógica colgada al reactivar
        _isFading   = false;
        _fadeTimer  = 0f;

        // Restaurar colores/gradientes al estado por defecto para que la próxima vez se vea "fresco"
        ResetVisuals();

        // Llevar de vuelta a la pool
        Pool.Instance.Despawn(this.gameObject);
    }

    // --- Helpers -------------------------------------------------------------

    private void ResetVisuals()
    {
        if (_usesGradient)
        {
            // Restaura el gradiente original clon (para no alterar el asset original)
            var gradientCopy = new Gradient();
            gradientCopy.SetKeys(
                (GradientColorKey[])_originalGradient.colorKeys.Clone(),
                (GradientAlphaKey[])_originalGradient.alphaKeys.Clone()
            );
            _lineRenderer.colorGradient = gradientCopy;
        }
        else
        {
            _lineRenderer.startColor = _originalStartColor;
            _lineRenderer.endColor   = _originalEndColor;
        }
    }
}
