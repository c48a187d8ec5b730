/*
 * Drives one HUD buff card. Setup fills in the color, icon and label for a buff type. Refresh
 * takes remaining time, full duration and alpha, and Punch plays a scale bounce. Setup also resets
 * the cached second, so a reused card rewrites its counter.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Gameplay
{
    /// <summary>
    /// Карточка активного бафа на HUD: фон цвета бафа, иконка, надпись, затемнение по мере
    /// убывания времени и счётчик оставшихся секунд. При подборе карточка пружинит.
    /// </summary>
    public class PlayerBuffView : MonoBehaviour
    {
        /// <summary>Строки секунд заранее, чтобы счётчик не создавал строки каждый кадр.</summary>
        private static string[] BuildSeconds()
        {
            // Covers 0 to 999 seconds; Refresh clamps into this range.
            var seconds = new string[1000];
            for (var i = 0; i < seconds.Length; i++)
                seconds[i] = i.ToString();
            return seconds;
        }

        private static readonly string[] Seconds = BuildSeconds();

        [SerializeField] private CanvasGroup _group;
        [SerializeField] private Image _background;
        [SerializeField] private Image _icon;
        [SerializeField] private TextMeshProUGUI _label;
        [Tooltip("Затемнение, растёт по кругу по мере того как баф кончается.")]
        [SerializeField] private Image _progress;
        [SerializeField] private TextMeshProUGUI _time;
        [SerializeField] private float _punchScale = 0.25f;
        [SerializeField] private float _punchTime = 0.3f;

        private Tween _punch;
        /// <summary>
        /// -1 matches no real second, so the first Refresh after Setup always writes the text.
        /// </summary>
        private int _shownSeconds = -1;

        public PlayerBuffType Type { get; private set; }

        public void Setup(PlayerBuffsConfig.Buff buff)
        {
            Type = buff.Type;
            name = "Buff_" + buff.Type;

            if (_background != null)
                _background.color = buff.Color;

            if (_icon != null)
            {
                _icon.sprite = buff.Icon;
                _icon.enabled = buff.Icon != null;
            }

            if (_label != null)
            {
                _label.text = buff.IconText;
                _label.enabled = !string.IsNullOrEmpty(buff.IconText);
            }

            _shownSeconds = -1;
        }

        public void Refresh(float remaining, float duration, float alpha)
        {
            if (_group != null)
                _group.alpha = alpha;

            // Example: 7.5 of 30 seconds left gives fill 0.75; a zero duration gives no darkening.
            if (_progress != null)
                _progress.fillAmount = duration > 0f ? 1f - Mathf.Clamp01(remaining / duration) : 0f;

            // Rounded up, so 0.2 seconds left still shows 1 and the counter reaches 0 only at the
            // end.
            var seconds = Mathf.Clamp(Mathf.CeilToInt(remaining), 0, Seconds.Length - 1);
            if (_time != null && seconds != _shownSeconds)
            {
                _shownSeconds = seconds;
                _time.text = Seconds[seconds];
            }
        }

        public void Punch()
        {
            // Completing the running punch and resetting the scale keeps bounces from stacking
            // into a drifting size.
            _punch?.Kill(true);
            transform.localScale = Vector3.one;
            // SetUpdate(true) runs the tween on unscaled time, so it plays while the game is
            // paused or slowed.
            _punch = transform.DOPunchScale(Vector3.one * _punchScale, _punchTime, 6, 0.5f).SetUpdate(true);
        }

        private void OnDisable()
        {
            // A card hidden mid-bounce is left at normal scale for its next show.
            _punch?.Kill(true);
            transform.localScale = Vector3.one;
        }
    }
}
