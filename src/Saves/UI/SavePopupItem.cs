/*
 * Fills one row of the saved games list. Setup loads the save's screenshot, or clears the image if
 * loading fails, and writes the save type and date. It wires the main button to send the save id
 * to the load callback and hides the delete button. Setup returns the item, so callers can chain
 * it after instantiation.
 */
using System;
using Extensions;
using Progress;
using Storage;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Saves.UI
{
    public class SavePopupItem : MonoBehaviour
    {
        [Inject] private IStorageService _storageService;
        [Inject] private IGameProfile _gameProfile;

        [SerializeField] private Image screenshot;
        [SerializeField] private TextMeshProUGUI info;
        [SerializeField] private Button button;
        [SerializeField] private Button deleteButton;

        public SavePopupItem Setup(SavedGame save, Action<int> onPressedLoad, Action<int> onPressedDelete)
        {
            screenshot.sprite = _storageService.TryLoadScreenshot(save.ScreenshotName, out var sprite)
                ? sprite
                : null;
            info.text = $"{save.SaveType}\n{save.DateTimeString}";

            // The lambda captures save, so each row reports its own id.
            button.onClick.AddListener(() => { onPressedLoad.Invoke(save.Id); });

            deleteButton.Deactivate();

            return this;
        }
    }
}
