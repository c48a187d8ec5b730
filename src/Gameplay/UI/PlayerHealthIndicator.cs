/*
 * Shows the player's health rounded up, colors the graphic from a gradient by the health-to-max
 * fraction, and on each change pulses the graphic's scale, shaking it on a loss. Changes within
 * _hitGroupWindow seconds of the last animation are grouped the same way as the armor indicator:
 * an equal or smaller change in the same direction is ignored. Unlike the armor indicator, it
 * never hides itself, and it returns the graphic to its position by completing the old shake
 * instead of storing a rest position.
 */
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Gameplay.UI
{
    public class PlayerHealthIndicator : MonoBehaviour
    {
        [SerializeField] private UnityEngine.UI.Graphic _targetGraphics;
        [SerializeField] private Color _defaultColor;
        [SerializeField] private Color _overhealColor;
        [SerializeField] private Gradient _amountGradient = new();

        [SerializeField] private float _scaleMultiplier = 0.5f;
        [SerializeField] private float _shakeStrengthMultiplier = 3f;
        [SerializeField] private float _animDuration = 0.3f;
        [SerializeField] private float _hitGroupWindow = 0.1f;

        private void SaveDefaultColor()
        {
            _defaultColor = Graphics.color;
        }
        
        private void SaveOverhealColor()
        {
            _overhealColor = Graphics.color;
        }

        private TMP_Text _text;
        private TMP_Text Text => _text ??= GetComponentInChildren<TMP_Text>();
        /// <summary>
        /// Falls back to the child text when no graphic is assigned, and caches that text in the
        /// serialized field.
        /// </summary>
        private UnityEngine.UI.Graphic Graphics => _targetGraphics != null ? _targetGraphics : (_targetGraphics = Text);

        private float _previousHealth = -1f;
        private float _currentAnimAbsDelta;
        private float _lastAnimTime;
        private bool _lastAnimWasDamage;
        private Tweener _scaleTween;
        private Tweener _shakeTween;

        private void ApplyDefaultColor()
        {
            Graphics.color = _defaultColor;
        }
        
        private void ApplyOverhealColor()
        {
            Graphics.color = _overhealColor;
        }

        [Inject]
        private void Construct(IPlayer player)
        {
            player.HealthAmount
                .Subscribe(value =>
                {
                    // Rounds up: a value of 12.1 shows 13, so any health above zero never reads 0.
                    var health = Mathf.CeilToInt(value);
                    Text.text = health.ToString();

                    float max = player.HealthAmountMax;
                    // Example: value 50 with max 200 gives 0.25 on the gradient. Overheal above
                    // max is clamped to 1, and a max of 0 or less gives 0.
                    float normalized = max > 0f ? Mathf.Clamp01(value / max) : 0f;
                    Graphics.color = _amountGradient.Evaluate(normalized);

                    // The first value only sets the starting point. After that a drop to zero is
                    // animated too, because there is no positive-value check here.
                    if (_previousHealth >= 0f)
                    {
                        float delta = value - _previousHealth;
                        if (Mathf.Abs(delta) > 0.01f)
                            AnimateChange(delta, max);
                    }

                    _previousHealth = value;
                })
                .AddTo(this);
        }

        private void AnimateChange(float delta, float max)
        {
            float absDelta = Mathf.Abs(delta);
            bool isDamage = delta < 0f;

            // Example with a 0.1-second window: a hit of -10, then -5 0.05 seconds later, ignores
            // the second; a -20 within the window restarts the animation sized to 20.
            bool isSameGroup = (Time.unscaledTime - _lastAnimTime) < _hitGroupWindow;
            if (isSameGroup && absDelta <= _currentAnimAbsDelta && isDamage == _lastAnimWasDamage)
                return;

            _currentAnimAbsDelta = isSameGroup
                ? Mathf.Max(_currentAnimAbsDelta, absDelta)
                : absDelta;
            _lastAnimTime = Time.unscaledTime;
            _lastAnimWasDamage = isDamage;

            RectTransform rt = Graphics.rectTransform;
            // Example: a grouped loss of 30 with max 100 gives normalized 0.3, scale 1.15 and
            // shake strength 0.3 × 3 × 10 = 9. If max is 0 or less, 0.1 is used.
            float normalized = max > 0f ? _currentAnimAbsDelta / max : 0.1f;
            float targetScale = 1f + normalized * _scaleMultiplier;

            _scaleTween?.Kill();
            // Completing the shake returns the graphic to where the shake started.
            _shakeTween?.Kill(true);

            // Resets before tweening, so a killed tween's leftover scale is not kept.
            rt.localScale = Vector3.one;

            _scaleTween = rt
                .DOScale(Vector3.one * targetScale, _animDuration * 0.4f)
                .SetEase(Ease.OutBack)
                .OnComplete(() =>
                {
                    // The second tween is stored again, so killing it on the next change or on
                    // destroy also stops the shrink.
                    _scaleTween = rt
                        .DOScale(Vector3.one, _animDuration * 0.6f)
                        .SetEase(Ease.OutQuad);
                });

            if (isDamage)
            {
                float strength = normalized * _shakeStrengthMultiplier;
                _shakeTween = rt.DOShakeAnchorPos(_animDuration, strength * 10f, 20, 90f);
            }
        }

        private void OnDestroy()
        {
            _scaleTween?.Kill();
            _shakeTween?.Kill();
        }
    }
}
