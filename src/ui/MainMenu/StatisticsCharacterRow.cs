/*
 * Switches a character row's completed glow and current-character icon on or off according to the
 * two flags passed to Set.
 */
using UnityEngine;

namespace UI.MainMenu
{
    public class StatisticsCharacterRow : MonoBehaviour
    {
        [SerializeField] private GameObject _completedGlow;
        [SerializeField] private GameObject _currentIcon;

        public void Set(bool isCompleted, bool isCurrent)
        {
            _completedGlow.SetActive(isCompleted);
            _currentIcon.SetActive(isCurrent);
        }
    }
}
