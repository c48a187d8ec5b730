/*
 * Activates its object, writes the localized unit label and fills the score and main-value labels
 * from a result. The main value is the wave count in Waves mode and the rounded final score
 * otherwise.
 */
using Localization;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Survival.UI
{
    public class SurvivalModeResultView : BaseBehaviour
    {
        [SerializeField] private TextMeshProUGUI _score;
        [SerializeField] private TextMeshProUGUI _time;
        [SerializeField] private TextMeshProUGUI _unit;

        public TextMeshProUGUI Value => _time;
        public TextMeshProUGUI Unit => _unit;

        public void Show(SurvivalModeResult result, SurvivalModeType type, bool newRecord = false)
        {
            gameObject.SetActive(true);

            if (_unit != null)
                _unit.text = LocalizationService.Localized(type.GetValueLabelToken());

            // With no result, both labels show a placeholder.
            if (result == null)
            {
                _score.text = "?????";
                _time.text = "?????";
            }
            else
            {
                _score.text = result.Stats.Score.Value.ToString();
                // Waves mode shows how many waves were reached, and every other type shows
                // FinalScore rounded to the nearest whole number.
                _time.text = type == SurvivalModeType.Waves
                    ? result.Stats.Waves.Value.ToString()
                    : Mathf.RoundToInt(result.Stats.FinalScore).ToString();
            }
        }
    }
}
