/*
 * Fills a panel for the most recent save, taken from the profile with SaveType.None as the filter.
 * It shows the localized level name, the save date and the screenshot when one loads. When there
 * is no save, or its screenshot cannot be loaded, a placeholder object is shown instead of the
 * image.
 */
using Progress;
using Storage;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Localization;

namespace Saves.UI
{
    public class ScreenshotUI : MonoBehaviour
    {
        [Inject] private IGameProfile _gameProfile;
        [Inject] private IStorageService _storageService;
        
        [SerializeField] private Image _screenshot;
        [SerializeField] private GameObject _unknownScreenshot;
        [SerializeField] private TextMeshProUGUI _levelName;
        [SerializeField] private TextMeshProUGUI _time;

        public void InitLastSave()
        {
            var lastSave = _gameProfile.GetLastSave(SaveType.None);
            if (lastSave != null)
            {
                _levelName.text = LocalizationService.Localized(lastSave.CurrentLevel);
                _time.text = lastSave.DateTimeString;
                if (_storageService.TryLoadScreenshot(lastSave, out var sprite))
                {
                    _screenshot.sprite = sprite;
                    _unknownScreenshot.SetActive(false);
                    return;
                }
            }
            
            // Reached when there is no save or no screenshot; in the latter case the level name
            // and time have already been filled in.
            _unknownScreenshot.SetActive(true);
        }
    }
}
