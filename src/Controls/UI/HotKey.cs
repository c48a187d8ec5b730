/*
 * Makes a UI element clickable by a game key: on key-down it simulates a click at its
 * RectTransform. It also keeps a child GameKeyView that shows the key, reusing one found among its
 * children or creating one from the injected prefab.
 */
using Controls;
using Controls.UI;
using Extensions;
using UnityEngine;
using Zenject;

namespace Controls.UI
{
    public class HotKey : BaseBehaviour
    {
        [Inject] private IInput _input;
        [Inject] private GameKeyView _gameKeyViewPrefab;
        [SerializeField] private GameKey _gameKey;

        private RectTransform _rectTransform;
        private GameKeyView _gameKeyView;
        
        public GameKey Key
        {
            get => _gameKey;
            set
            {
                _gameKey = value;
                // Rerunning OnEnable pushes the new key to the child view.
                OnEnable();
            }
        }

        private void Update()
        {
            if (_input.GetKeyDown(Key))
            {
                _rectTransform = GetComponent<RectTransform>();
                _rectTransform.SimulateClickAtPosition();
            }
        }
        
        private void OnEnable()
        {
            if (_gameKeyView == null)
            {
                if (this.TryGetComponentInChildren(out _gameKeyView, false) == false)
                {
                    // Without a child view or a prefab, the view stays null and the key is not
                    // displayed.
                    if (_gameKeyViewPrefab == null)
                    {
                        return;
                    }
                    // The instance takes the prefab's anchoredPosition so it sits where the prefab
                    // places it.
                    _gameKeyView = Instantiate(_gameKeyViewPrefab, null, null, transform);
                    var keyViewRT = _gameKeyView.GetComponent<RectTransform>();
                    var keyViewPrefabRT = _gameKeyViewPrefab.GetComponent<RectTransform>();
                    keyViewRT.anchoredPosition = keyViewPrefabRT.anchoredPosition;
                    
                }
            }

            _gameKeyView.Key = Key;
        }
    }
}
