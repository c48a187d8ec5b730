/*
 * Shows the player's armor as a rounded number and hides the object when it rounds to zero. On
 * each change it pulses the graphic's scale, and on a loss it also shakes the graphic. Changes
 * within _hitGroupWindow seconds of the last animation are grouped: a change in the same direction
 * that is the same size or smaller is ignored, and a larger one or one in the other direction
 * restarts the animation.
 */
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using Zenject;

namespace Gameplay.UI
{
    public class PlayerArmorIndicator : MonoBehaviour
    {
        public RectTransform Graphics;

        [SerializeField] private float _scaleMultiplier = 0.5f;
        [SerializeField] private float _shakeStrengthMultiplier = 3f;
        [SerializeField] private float _animDuration = 0.3f;
        [SerializeField] private float _hitGroupWindow = 0.1f;

        private TMP_Text _text;
        private TMP_Text Text => _text ??= GetComponentInChildren<TMP_Text>();

        /// <summary>
        /// -1 means no value has been seen yet, so the first value sets the starting point without
        /// animating.
        /// </summary>
        private float _previousArmor = -1f;
        private float _currentAnimAbsDelta;
        private float _lastAnimTime;
        private bool _lastAnimWasDamage;
        private Tweener _scaleTween;
        private Tweener _shakeTween;
        private Vector2? _restAnchoredPos;

        [Inject]
        private void Construct(IPlayer player)
        {
            player.Armor
                .Subscribe(value =>
                {
                    var armor = Mathf.RoundToInt(value);
                    Text.text = armor.ToString();
                    gameObject.SetActive(armor > 0);

                    // No animation while the rounded armor is 0 (the object is hidden then), but
                    // _previousArmor is still updated below.
                    if (_previousArmor >= 0 && armor > 0)
                    {
                        float delta = value - _previousArmor;
                        if (Mathf.Abs(delta) > 0.01f)
                            AnimateChange(delta, player.ArmorAmountMax);
                    }
                    _previousArmor = value;
                })
                .AddTo(this);
        }

        private void AnimateChange(float delta, float max)
        {
            if (Graphics == null) return;

            float absDelta = Mathf.Abs(delta);
            bool isDamage = delta < 0f;

            // Unscaled time keeps grouping working when the game's time scale is changed or
            // paused.
            bool isSameGroup = (Time.unscaledTime - _lastAnimTime) < _hitGroupWindow;
            if (isSameGroup && absDelta <= _currentAnimAbsDelta && isDamage == _lastAnimWasDamage)
                return;

            _currentAnimAbsDelta = isSameGroup ? Mathf.Max(_currentAnimAbsDelta, absDelta) : absDelta;
            _lastAnimTime = Time.unscaledTime;
            _lastAnimWasDamage = isDamage;

            // Example: max 100 and a grouped change of 25 give normalized 0.25, scale 1 + 0.25 ×
            // 0.5 = 1.125, and shake strength 0.25 × 3 × 10 = 7.5. If max is 0 or less, 0.1 is
            // used.
            float normalized = max > 0f ? _currentAnimAbsDelta / max : 0.1f;
            float targetScale = 1f + normalized * _scaleMultiplier;

            // The rest position is captured on the first animation only, so killing a shake
            // partway and resetting here always returns to the same spot.
            _restAnchoredPos ??= Graphics.anchoredPosition;
            _scaleTween?.Kill();
            _shakeTween?.Kill();

            Graphics.localScale = Vector3.one;
            Graphics.anchoredPosition = _restAnchoredPos.Value;

            // Grows over 40% of the duration and shrinks back over 60%. The second tween is stored
            // again, so a later Kill stops it too.
            _scaleTween = Graphics
                .DOScale(Vector3.one * targetScale, _animDuration * 0.4f)
                .SetEase(Ease.OutBack)
                .OnComplete(() =>
                {
                    _scaleTween = Graphics
                        .DOScale(Vector3.one, _animDuration * 0.6f)
                        .SetEase(Ease.OutQuad);
                });

            if (isDamage)
            {
                float strength = normalized * _shakeStrengthMultiplier;
                _shakeTween = Graphics.DOShakeAnchorPos(_animDuration, strength * 10f, 20, 90f);
            }
        }

        private void OnDestroy()
        {
            _scaleTween?.Kill();
            _shakeTween?.Kill();
        }
    }
}
