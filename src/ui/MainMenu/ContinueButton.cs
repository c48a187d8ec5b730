/*
 * Shows a preview of the last save under the continue button, but only once a game has been
 * started. OnSelected and OnDeselected show and hide that preview.
 */
using DG.Tweening;
using Saves.UI;
using UnityEngine;
using Zenject;

namespace UI.MainMenu
{
    public class ContinueButton : MonoBehaviour
    {
        [Inject] private IGameGlobal _gameGlobal;

        private ScreenshotUI _screenshot;

        private void Start()
        {
            // With no started game, _screenshot stays null, so the select and deselect handlers
            // below do nothing.
            if (!_gameGlobal.IsStarted) return;
            _screenshot = GetComponentInChildren<ScreenshotUI>();
            _screenshot?.InitLastSave();
            
            OnDeselected();
        }

        public void OnSelected()
        {
            _screenshot?.gameObject.SetActive(true);
        }

        public void OnDeselected()
        {
            _screenshot?.gameObject.SetActive(false);
        }
    }
}
