using DG.Tweening;
using UnityEngine;

/// <summary>
/// Horizontal window curtain that slides from off-screen-left to its authored position
/// on command. Pure animation, no idea about text/context - the caller wires these calls
/// to whatever driver it wants.
///
/// Uses anchoredPosition (not localPosition) so it stays correct inside any canvas layout
/// regardless of pivot/anchor setup.
/// The off-screen pose is derived from the canvas width, so it always parks fully behind the
/// left edge even on resolutions different from the one it was authored on.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class UIShtorkaPerfect : MonoBehaviour
{
    /// <summary>Fires once the show animation finishes (curtain fully visible).</summary>
    public event System.Action OnArrived;

    /// <summary>Fires once the hide animation finishes (curtain fully parked off-screen).</summary>
    public event System.Action OnHidden;

    [Header("Animation")]
    [SerializeField] private float duration = 0.6f;
    [SerializeField] private Ease ease = Ease.OutCubic;

    [Tooltip("Extra offset added to the screen width when parking the curtain off-screen on the left.")]
    [SerializeField] private float offscreenPadding = 100f;

    [SerializeField] private bool useUnscaledTime = true;

    private RectTransform _rect;
    private Vector2 _shownPos;
    private Vector2 _hiddenPos;
    private Tween _tween;

    private void Awake()
    {
        _rect = (RectTransform)transform;

        // Authored position is the "visible" pose.
        _shownPos = _rect.anchoredPosition;

        // Park it fully behind the left edge: canvas width + padding to the left of the shown pose.
        float canvasWidth = Screen.width;
        // Screen.width is used only when there is no parent canvas or it has no RectTransform.
        var canvas = _rect.GetComponentInParent<Canvas>();
        if (canvas != null)
        {
            var canvasRect = canvas.GetComponent<RectTransform>();
            if (canvasRect != null)
                canvasWidth = canvasRect.rect.width;
        }

        // E.g. shown x 0, canvas width 1920 and padding 100 give hidden x -2020. Both poses are
        // fixed here and do not follow later canvas resizes.
        _hiddenPos = new Vector2(_shownPos.x - canvasWidth - offscreenPadding, _shownPos.y);

        _rect.anchoredPosition = _hiddenPos;
    }

    public void SlideIn()
    {
        // Killing the previous tween skips its OnComplete, so reversing mid-slide raises only the
        // event of the latest call.
        _tween?.Kill();
        // The slide starts from the current position but always takes the full duration, even when
        // the remaining distance is shorter.
        _tween = _rect.DOAnchorPos(_shownPos, duration)
            .SetUpdate(useUnscaledTime)
            .SetEase(ease)
            .OnComplete(() => OnArrived?.Invoke());
    }

    public void SlideOut()
    {
        _tween?.Kill();
        _tween = _rect.DOAnchorPos(_hiddenPos, duration)
            .SetUpdate(useUnscaledTime)
            .SetEase(ease)
            .OnComplete(() => OnHidden?.Invoke());
    }

    /// <summary>
    /// Kills any running animation and parks the curtain off-screen immediately.
    /// </summary>
    public void ResetOffscreen()
    {
        _tween?.Kill();
        // No OnHidden is raised for this instant park.
        _rect.anchoredPosition = _hiddenPos;
    }

    private void OnDestroy()
    {
        // Prevents a running tween from touching this RectTransform after destruction.
        _tween?.Kill();
    }
}
