/*
 * Drives one survival mode tab button, showing selected, unselected and highlighted states by
 * tweening the label's colour and scale and a glow image's alpha with DOTween. SetSelected is the
 * one method that applies state. SetHighlighted stores a flag and re-runs it, and OnEnable
 * re-applies it instantly after OnDisable has killed the running tweens. Every tween ignores
 * timeScale, so the tab keeps animating when game time is slowed. Each LateUpdate moves the tab's
 * pivot under its label's centre without moving the tab on screen.
 */
using DG.Tweening;
using TMPro;
using ui;
using UnityEngine;
using UnityEngine.UI;

namespace Survival.UI
{
    /// <summary>
    /// Вкладка выбора режима выживания, кликается, подсвечивается. Вешается на саму кнопку.
    /// </summary>
    public class SurvivalModeTab : MonoBehaviour
    {
        [SerializeField] private SurvivalModeType _type;
        [SerializeField] private Button _button;
        [SerializeField] private TextMeshProUGUI _label;

        [Header("Selected")]
        [SerializeField] private Image _glow;

        [Space]
        [SerializeField] private Color _selectedColor = Color.white;
        [SerializeField] private Color _unselectedColor = new(1f, 1f, 1f, 0.35f);
        [SerializeField] private float _unselectedScale = 0.8f;
        [SerializeField] private float _duration = 0.15f;
        [SerializeField] private float _selectedGlowAlpha = 0.75f;
        [SerializeField] private float _selectFlashAlpha = 1f;
        [SerializeField] private float _selectPopScale = 1.15f;

        [Header("New mode pulse")]
        [SerializeField] private Color _pulseColor = new(1f, 1f, 1f, 0.9f);
        [SerializeField] private float _pulseScale = 0.88f;
        [SerializeField] private float _glowAlpha = 0.9f;
        [SerializeField] private float _pulsePeriod = 1.2f;

        private bool _isSelected;
        private bool _isHighlighted;
        private RectTransform _rect;
        private MELDEVO_UI_ClickSfx _clickSfx;

        public SurvivalModeType Type => _type;
        public Button Button => _button;

        private void Awake()
        {
            // The cast throws if the transform is not a RectTransform.
            _rect = (RectTransform)transform;

            // The click sound component is optional. When present, its PlayOnClick is turned off
            // and PlayClickSound plays its clickSound instead.
            if (!TryGetComponent(out _clickSfx))
            {
                return;
            }

            _clickSfx.PlayOnClick = false;
        }

        /// <summary>
        /// Вешается на кнопку онклика, звук проигрывает сразу.
        /// </summary>
        public void PlayClickSound()
        {
            // Does nothing when the tab has no click sound component. Otherwise the sound plays at
            // Vector3.zero with the third argument false.
            if (_clickSfx != null)
            {
                GameSounds.Instance.PlayOneShot(_clickSfx.clickSound, Vector3.zero, false);
            }
        }

        private void LateUpdate()
        {
            KeepPivotOnLabel();
        }

        private void KeepPivotOnLabel()
        {
            Rect tab = _rect.rect;
            // Skips zero or negative widths, which would divide by zero below.
            if (tab.width <= 0f)
            {
                return;
            }

            RectTransform label = _label.rectTransform;
            // Gives the label's centre in the tab's local space: its pivot position plus the
            // offset from pivot to centre, scaled by its local scale. Example: localPosition.x 10,
            // pivot 0 and width 40 at scale 1 give 10 + 0.5 * 40 = 30.
            float labelX = label.localPosition.x + (0.5f - label.pivot.x) * label.rect.width * label.localScale.x;

            Vector2 pivot = _rect.pivot;
            // Pivot as a fraction of the tab width. Example: width 200 with xMin -100 and a label
            // centre of 30 give (30 + 100) / 200 = 0.65.
            float pivotX = (labelX - tab.xMin) / tab.width;
            // Changes under 0.0005 are ignored, so the rect is not rewritten every frame over
            // rounding noise.
            if (Mathf.Abs(pivotX - pivot.x) < 0.0005f)
            {
                return;
            }

            // Shifting anchoredPosition by the pivot change times the width keeps the rect in
            // place while its pivot moves. At scale 1, going from 0.5 to 0.65 on width 200 adds
            // 30.
            _rect.anchoredPosition += new Vector2((pivotX - pivot.x) * tab.width, 0f);
            _rect.pivot = new Vector2(pivotX, pivot.y);
        }

        private void OnEnable()
        {
            // Tweens were killed in OnDisable, so the stored state is snapped back without
            // animation.
            SetSelected(_isSelected, instant: true);
        }

        private void OnDisable()
        {
            // Passing false kills the tweens without jumping them to their end values.
            _label.DOKill(false);
            _label.transform.DOKill(false);
            if (_glow != null)
            {
                _glow.DOKill(false);
            }
        }

        /// <summary>
        /// Instant = сразу, без анимации.
        /// </summary>
        public void SetSelected(bool selected, bool instant)
        {
            // The pop and flash run only when selection turns on from off with animation.
            // Re-selecting an already selected tab, or snapping instantly, gets the plain path.
            bool appear = selected && !_isSelected && !instant;
            _isSelected = selected;

            Color color = selected ? _selectedColor : _unselectedColor;
            Vector3 scale = Vector3.one * (selected ? 1f : _unselectedScale);
            Transform labelTransform = _label.transform;

            // Running colour and scale tweens are killed first so new ones don't fight them. This
            // includes a pulse loop or pop sequence aimed at the label transform.
            _label.DOKill(false);
            labelTransform.DOKill(false);

            if (instant)
            {
                _label.color = color;
                labelTransform.localScale = scale;
            }
            else if (appear)
            {
                // Только появляющаяся выделяется бликом и пушем, остальное ровно как и было.
                _label.DOColor(color, _duration).SetUpdate(true);

                // Setting the label transform as the target lets labelTransform.DOKill stop this
                // sequence. The label overshoots to _selectPopScale, then settles at 1, so with a
                // 0.15 duration the pop takes 0.3 seconds.
                DOTween.Sequence()
                    .SetTarget(labelTransform)
                    .SetUpdate(true)
                    .Append(labelTransform.DOScale(_selectPopScale, _duration).SetEase(Ease.OutQuad))
                    .Append(labelTransform.DOScale(scale, _duration).SetEase(Ease.InOutSine));
            }
            else
            {
                _label.DOColor(color, _duration).SetUpdate(true);
                labelTransform.DOScale(scale, _duration).SetEase(Ease.OutQuad).SetUpdate(true);
            }

            if (selected)
            {
                ShowSelectedGlow(instant, appear);
                return;
            }

            if (_isHighlighted)
            {
                // An unselected, highlighted tab pulses. When animated, the pulse is delayed by
                // _duration so the fade to the unselected look finishes first.
                StartPulse(instant ? 0f : _duration);
                return;
            }

            HideGlow(instant);
        }

        public void SetHighlighted(bool highlighted)
        {
            // Repeated calls with the same value do nothing, so a running pulse is not restarted.
            if (_isHighlighted == highlighted)
            {
                return;
            }

            _isHighlighted = highlighted;

            // A selected tab only records the flag. Its pulse starts when SetSelected(false, ...)
            // is called later.
            if (_isSelected)
            {
                return;
            }

            // Re-running the unselected state with animation either starts the pulse or fades the
            // glow out, depending on the new flag.
            SetSelected(false, instant: false);
        }

        private void ShowSelectedGlow(bool instant, bool flash)
        {
            if (_glow == null)
            {
                return;
            }

            _glow.DOKill(false);
            if (instant)
            {
                SetGlowAlpha(_selectedGlowAlpha);
                return;
            }

            if (!flash)
            {
                _glow.DOFade(_selectedGlowAlpha, _duration).SetUpdate(true);
                return;
            }

            // The glow rises to _selectFlashAlpha, then settles to _selectedGlowAlpha over twice
            // the duration, 0.45 seconds in total with the defaults.
            DOTween.Sequence()
                .SetTarget(_glow)
                .SetUpdate(true)
                .Append(_glow.DOFade(_selectFlashAlpha, _duration).SetEase(Ease.OutQuad))
                .Append(_glow.DOFade(_selectedGlowAlpha, _duration * 2f).SetEase(Ease.InOutSine));
        }

        private void SetGlowAlpha(float alpha)
        {
            Color glowColor = _glow.color;
            glowColor.a = alpha;
            _glow.color = glowColor;
        }

        private void StartPulse(float delay)
        {
            // Keeps an endless loop from starting on a tab that is selected, not highlighted, or
            // not active and enabled.
            if (!_isHighlighted || _isSelected || !isActiveAndEnabled)
            {
                return;
            }

            // Each yoyo leg takes half the period, so one full pulse out and back lasts
            // _pulsePeriod: 0.6 seconds each way with the default 1.2.
            float half = _pulsePeriod * 0.5f;

            _label.DOColor(_pulseColor, half)
                .SetEase(Ease.InOutSine)
                .SetDelay(delay)
                .SetLoops(-1, LoopType.Yoyo)
                .SetUpdate(true);

            _label.transform.DOScale(_pulseScale, half)
                .SetEase(Ease.InOutSine)
                .SetDelay(delay)
                .SetLoops(-1, LoopType.Yoyo)
                .SetUpdate(true);

            if (_glow != null)
            {
                // SetSelected does not kill glow tweens, so they are killed here before the
                // looping fade starts.
                _glow.DOKill(false);
                _glow.DOFade(_glowAlpha, half)
                    .SetEase(Ease.InOutSine)
                    .SetDelay(delay)
                    .SetLoops(-1, LoopType.Yoyo)
                    .SetUpdate(true);
            }
        }

        private void HideGlow(bool instant)
        {
            if (_glow == null)
            {
                return;
            }

            _glow.DOKill(false);
            if (instant)
            {
                SetGlowAlpha(0f);
                return;
            }

            _glow.DOFade(0f, _duration).SetUpdate(true);
        }
    }
}
