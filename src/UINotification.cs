/*
 * Shows one localized notification at a time near the top of this object. The text fades in, can
 * shake, stays for _showDuration, fades out, and then the object is deactivated. Each Show first
 * kills the running DOTween sequence. That sequence's OnKill handler clears alpha and deactivates
 * the object, so killing a sequence and hiding the object share one path.
 */
using DG.Tweening;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Extensions;
using Localization;
using UniRx;
using TMPro;

public class UINotification : BaseBehaviour, IUINotification
{
    [Inject]
    IFeedbackPanel _feedbackPanel;
    [Inject]
    IGameUI _gameUI;

    private float _topOffset = -12f;
    [SerializeField]
    private float _appearDuration = 0.4f;
    [SerializeField]
    private float _appearOffset = 50f;
    [SerializeField]
    private Ease _appearEase = Ease.OutCubic;

    [SerializeField]
    private float _showDuration = 2f;

    private float _hideDuration = 0.25f;
    [SerializeField]
    private Ease _hideEase = Ease.InCubic;

    [Header("Shake")]
    [SerializeField]
    private float _shakeDelay = 0.3f;
    [SerializeField]
    private float _shakeDuration = 0.3f;
    [SerializeField]
    private float _shakeStrength = 0.1f;
    [SerializeField]
    private int _shakeVibrato = 10;
    [SerializeField]
    private float _shakeRandomness = 90f;

    protected override void Construct()
    {
        Cache(out _text, true, true);
        Cache(out _canvasGroup, true, true);
        HideInConstruct();
    }

    [SerializeField]
    Vector3 _originalTextPosition;

    public void HideAndReset()
    {
        Hide();
        _textContainer.SetParent(transform, false);
        _textContainer.anchorMin = new Vector2(0.5f, 1f);
        _textContainer.anchorMax = new Vector2(0.5f, 1f);
        _textContainer.pivot = new Vector2(0.5f, 1f);
        _textContainer.anchoredPosition = new Vector2(0f, _topOffset);
        _canvasGroup.alpha = 0f;
    }
    TMP_Text _text;
    CanvasGroup _canvasGroup;
    Sequence _sequence;
    [SerializeField]
    RectTransform _textContainer;
    [SerializeField]
    Image _highlightImage;
    public void Show(string token, bool shake = false, bool currentParentWindow = true)
    {
        // Moves the container back under this object and anchors it top centre with a top pivot,
        // so its layout does not depend on where it was before.
        _textContainer.SetParent(transform, false);
        _textContainer.anchorMin = new Vector2(0.5f, 1f);
        _textContainer.anchorMax = new Vector2(0.5f, 1f);
        _textContainer.pivot = new Vector2(0.5f, 1f);
        _textContainer.anchoredPosition = new Vector2(0f, _topOffset);
        // This must come before SetActive(true), because killing the old sequence fires its
        // OnKill, which deactivates the object.
        KillCurrentSequence();
        gameObject.SetActive(true);
        SetText(token.Localized());
        // Replaces the position set above: with the default _topOffset of -12, the container ends
        // up at y = 38.
        _textContainer.anchoredPosition = new Vector2(0f, _topOffset + 50);
        _canvasGroup.alpha = 1;

        var strength = Vector2.one * _shakeStrength;

        _sequence = DOTween.Sequence().SetUpdate(true).OnKill(() =>
        {
            _canvasGroup.alpha = 0f;
            gameObject.SetActive(false);
        });
        // Starts from zero so the first fade runs from 0 to 1. That fade uses _hideDuration, so
        // with the defaults the sequence lasts 0.25 + 2 + 0.25 = 2.5 s, or 2.8 s with the 0.3 s
        // shake. SetUpdate(true) keeps it on unscaled time.
        _canvasGroup.alpha = 0f;
        _sequence.Append(_canvasGroup.DOFade(1f, _hideDuration).SetEase(Ease.OutCubic));

        if (shake)
        {
            // strength becomes (0.1, 0.1, 0) as a Vector3, so the shake moves only along x and y.
            _sequence.Append(_textContainer.DOShakePosition(_shakeDuration, strength, _shakeVibrato, _shakeRandomness));
        }

        _sequence.AppendInterval(_showDuration);
        _sequence.Append(_canvasGroup.DOFade(0f, _hideDuration).SetEase(_hideEase));
        _sequence.OnComplete(Hide);
    }

    public void Show(string token, FeedbackColor feedbackColor, bool shake = false, bool currentParentWindow = true)
    {
        Show(token, shake, currentParentWindow);

        // Applied after Show; values not listed here keep the previous highlight color.
        switch (feedbackColor)
        {
            case FeedbackColor.White:
                _highlightImage.color = Color.white;
                break;
            case FeedbackColor.Green:
                _highlightImage.color = Color.green;
                break;
            case FeedbackColor.Red:
                _highlightImage.color = Color.red;
                break;
            default:
                break;
        }
    }

    private void SetText(string text)
    {
        _text.text = text;
    }

    private void DoShake()
    {
    }

    private void KillCurrentSequence()
    {
        if (_sequence != null)
        {
            _sequence.Kill(false);
            _sequence = null;
        }
    }

    private void Hide()
    {
        // Clears _sequence so a later Show does not kill it again; the alpha and active state set
        // below match what OnKill already sets.
        KillCurrentSequence();
        _canvasGroup.alpha = 0f;
        gameObject.SetActive(false);
    }
}
