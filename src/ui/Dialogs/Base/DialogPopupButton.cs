/*
 * A copied dialog button. Setup fills in its label, click callback, displayed key and hotkey list,
 * and Select triggers the same click listeners as a real click.
 */
using System;
using System.Linq;
using Controls;
using Controls.UI;
using Extensions;
using TMPro;
using UI.Navigation;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Dialogs.Base
{
    public class DialogPopupButton : MonoBehaviour
    {
        public GameKey[] HotKeys { get; private set; } = new GameKey[0];

        private GameKeyView _gameKeyView;

        public DialogPopupButton Setup(string text, Action callback, DiContainer diContainer,
            params GameKey[] hotKeys)
        {
            GetComponentInChildren<TextMeshProUGUI>().text = text;
            // Listeners are added, never replaced. Calling Setup twice on the same instance makes
            // each click run both callbacks.
            GetComponentInChildren<Button>().onClick.AddListener(callback.Invoke);

            if (!_gameKeyView)
                _gameKeyView = GetComponentInChildren<GameKeyView>(true).Inject(diContainer);

            if (_gameKeyView)
                _gameKeyView.Key = hotKeys.FirstOrDefault();

            HotKeys = hotKeys;

            return this;
        }

        public void Select() => GetComponentInChildren<Button>().onClick.Invoke();
    }
}
