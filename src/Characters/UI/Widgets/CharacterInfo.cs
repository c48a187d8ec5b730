/*
 * Shows the info text and current-character label for the previewed character, and hides itself
 * when there is none. In skin selection mode it stays visible only for the selected Survival skin
 * or a locked character; otherwise it shows the character's description or unlock hint.
 * SetSkinSelectionMode takes effect on the next preview change.
 */
using Localization;
using TMPro;
using UnityEngine;
using Zenject;

namespace Characters.UI.Widgets
{
    public class CharacterInfo : CharacterPopupWidget
    {
        [Inject] private Progress.IGameProfile _gameProfile;
        [SerializeField] private TextMeshProUGUI _info;
        [SerializeField] private GameObject _currentLabel;
        private bool _skinSelectionMode;

        public void SetSkinSelectionMode(bool isSkinMode)
        {
            _skinSelectionMode = isSkinMode;
        }
        
        public override void OnCharacterPreview(Character character)
        {
            gameObject.SetActive(character != null);
            if (character == null) return;

            if (_skinSelectionMode)
            {
                var isUnlocked = _gameProfile.IsCharacterUnlocked(character.Type);
                var isSelected = character.Type == _gameProfile.SurvivalSkin;
                // Example: an unlocked skin that is not the selected one hides the widget, while a
                // locked one shows the unlock hint, with the label only if it is the selected
                // skin.
                if (isUnlocked && !isSelected)
                {
                    gameObject.SetActive(false);
                    return;
                }

                _currentLabel.SetActive(isSelected);
                if (isUnlocked)
                    _info.gameObject.SetActive(false);
                else
                {
                    _info.gameObject.SetActive(true);
                    _info.text = "survival_ui_unlock_character_skin_info".Localized();
                }

                return;
            }

            _info.gameObject.SetActive(true);
            // The current label is never shown for Survival characters.
            _currentLabel.SetActive(character.GameMode != GameMode.Survival && character.Type == _gameProfile.CurrentCharacter);
            if (character.IsUnlocked)
            {
                _info.text = character.Type.LocalizedDescription();
            }
            else
            {
                // Locked characters use a key built from their token plus _unlock.
                var key = $"{character.Type.GetLocalizationToken()}_unlock";
                _info.text = key.Localized();
            }
        }
    }
}
