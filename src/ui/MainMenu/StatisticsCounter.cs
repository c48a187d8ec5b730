/*
 * Writes a statistic's label and value into its two text fields, showing both strings exactly as
 * given.
 */
using TMPro;
using UnityEngine;

namespace UI.MainMenu
{
    public class StatisticsCounter : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _label;
        [SerializeField] private TextMeshProUGUI _value;

        public void Set(string label, string value)
        {
            _label.text = label;
            _value.text = value;
        }
    }
}
