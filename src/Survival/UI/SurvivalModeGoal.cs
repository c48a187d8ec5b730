/*
 * Shows which medal a best value has earned and the next medal with its target, using the tier
 * thresholds from a config. Refresh writes the unit and best value, finds the highest threshold
 * reached and passes that medal and the next threshold to SetMedal, which can also be called
 * directly. Sprites and colors come from the config's tier data, falling back to the no-medal
 * sprite and white.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Survival.UI
{
    public class SurvivalModeGoal : MonoBehaviour
    {
        [Header("Config")]
        [SerializeField] private SurvivalModeConfig _config;

        [Header("Sprites")]
        [SerializeField] private Sprite _noMedalSprite;

        [Header("UI")]
        [SerializeField] private Image _currentMedalImage;
        [SerializeField] private Image _nextMedalImage;
        [SerializeField] private GameObject _nextMedalRoot;
        [SerializeField] private GameObject _arrowRoot;
        [SerializeField] private TextMeshProUGUI _timeText;
        [SerializeField] private TextMeshProUGUI _timeTextCurrentBest;
        [SerializeField] private TextMeshProUGUI _unit;

        public TextMeshProUGUI CurrentValue => _timeTextCurrentBest;
        public TextMeshProUGUI NextValue => _timeText;
        public TextMeshProUGUI Unit => _unit;

        public void Refresh(float bestValue, SurvivalModeType type = SurvivalModeType.Classic)
        {
            if (_unit != null)
                _unit.text = Localization.LocalizationService.Localized(type.GetValueLabelToken());
            if (_timeTextCurrentBest != null)
                _timeTextCurrentBest.text = FormatScore(bestValue);

            if (_config == null || _config.FinalScoreTiers == null)
            {
                // Without a config or tiers the goal shows no medal, with 0 as the next target.
                SetMedal(Medal.None, 0f);
                return;
            }

            float[] thresholds = _config.GetMedalThresholds(type);
            var current = Medal.None;
            // Scans from the highest threshold down, and a hit at index i gives medal i + 1. With
            // [100, 250, 500, 1000] and a best of 300, index 1 matches, so the medal is Silver.
            for (int i = thresholds.Length - 1; i >= 0; i--)
            {
                if (bestValue >= thresholds[i])
                {
                    current = (Medal)(i + 1);
                    break;
                }
            }

            int currentIndex = (int)current;
            // Because a medal's value is its threshold index + 1, the next target sits at index
            // (int)current. For Silver that is thresholds[2] = 500, and for None it is
            // thresholds[0].
            float nextMedalFinalScore = currentIndex < thresholds.Length ? thresholds[currentIndex] : 0f;
            SetMedal(current, nextMedalFinalScore);
        }

        public void SetMedal(Medal current, float nextMedalFinalScore)
        {
            if (_currentMedalImage != null)
                _currentMedalImage.sprite = GetSprite(current);

            // Platinum is the last medal, so for it the next-medal parts are hidden and the target
            // text is cleared.
            bool hasNextMedal = current != Medal.Platinum;
            if (_nextMedalRoot != null)
                _nextMedalRoot.SetActive(hasNextMedal);
            if (_arrowRoot != null)
                _arrowRoot.SetActive(hasNextMedal);

            if (!hasNextMedal)
            {
                if (_timeText != null)
                    _timeText.text = string.Empty;
                return;
            }

            var next = (Medal)((int)current + 1);
            var color = GetColor(next);
            if (_nextMedalImage != null)
                _nextMedalImage.sprite = GetSprite(next);
            if (_timeText != null)
            {
                _timeText.text = FormatScore(nextMedalFinalScore);
                // The target text takes the next medal's color.
                _timeText.color = color;
            }
        }

        private Sprite GetSprite(Medal medal)
        {
            var tiers = _config != null ? _config.FinalScoreTiers : null;
            if (tiers == null)
                return _noMedalSprite;

            switch (medal)
            {
                case Medal.Bronze: return tiers.BronzeSprite;
                case Medal.Silver: return tiers.SilverSprite;
                case Medal.Gold: return tiers.GoldSprite;
                case Medal.Platinum: return tiers.PlatinumSprite;
                default: return _noMedalSprite;
            }
        }

        private Color GetColor(Medal medal)
        {
            var tiers = _config != null ? _config.FinalScoreTiers : null;
            if (tiers == null)
                return Color.white;

            switch (medal)
            {
                case Medal.Bronze: return tiers.BronzeColor;
                case Medal.Silver: return tiers.SilverColor;
                case Medal.Gold: return tiers.GoldColor;
                case Medal.Platinum: return tiers.PlatinumColor;
                default: return Color.white;
            }
        }

        /// <summary>
        /// The order of these values matters. Refresh casts index + 1 to this enum, and SetMedal
        /// takes current + 1 as the next medal.
        /// </summary>
        public enum Medal
        {
            None,
            Bronze,
            Silver,
            Gold,
            Platinum
        }

        private static string FormatScore(float score)
        {
            // Rounds to the nearest whole number and shows negatives as 0.
            return Mathf.Max(0, Mathf.RoundToInt(score)).ToString();
        }
    }
}
