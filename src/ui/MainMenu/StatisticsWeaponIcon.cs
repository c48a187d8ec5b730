/*
 * Weapon icon in the statistics panel: Setup assigns its sprite once, and Set shows it white when
 * owned or nearly transparent when missing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.MainMenu
{
    public class StatisticsWeaponIcon : MonoBehaviour
    {
        /// <summary>
        /// Alpha 0.05 leaves only a faint outline of a missing weapon.
        /// </summary>
        [SerializeField] Color _missingColor = new Color(1f, 1f, 1f, 0.05f);
        [SerializeField] Image _icon;

        public void Setup(Sprite sprite)
        {
            _icon.sprite = sprite;
        }

        public void Set(bool hasWeapon)
        {
            _icon.color = hasWeapon ? Color.white : _missingColor;
        }
    }
}
