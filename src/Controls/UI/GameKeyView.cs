/*
 * Shows the binding glyph for one game key, as a sprite when the input layer provides one and as
 * text otherwise. It refreshes when the input source changes or when the mapper reports a remap of
 * this key.
 */
using Extensions;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Zenject;
using Image = UnityEngine.UI.Image;
namespace Controls.UI
{
    public class GameKeyView : BaseBehaviour
    {
        [Inject] private IInput _input;
        [Inject] private IGameInputMapper _inputMapper;
        [SerializeField] private GameKey _key;
        [SerializeField] bool _gamepadOnly = true;
        public GameKey Key
        {
            get => _key;
            // Changing the key redraws at once.
            set
            {
                _key = value;
                HandleCurrent();
            }
        }

        private TextMeshProUGUI _text;
        private Image _icon;

        protected override void Construct()
        {
            _input.InputSource.Subscribe(_ => { HandleCurrent(); }).AddTo(this);
            _inputMapper.OnMapChanged.Where(k => k == _key)
                .Subscribe(_ =>
                {
                    HandleCurrent();
                }).AddTo(this);

            base.Construct();
        }

        /// <summary>
        /// Does nothing while the component is disabled or before _input is injected. Otherwise, on
        /// non-gamepad input a gamepad-only view hides its whole GameObject. Because the
        /// subscriptions stay alive, the view reappears when the source switches back.
        /// </summary>
        private void HandleCurrent()
        {
            if (_input == null || enabled == false)
            {
                return;
            }
            var shouldActivate = _input.IsGamepad || !_gamepadOnly;

            if (!_text)
            {
                this.Cache(out _text, true);
            }
            if (!_icon)
            {
                this.Cache(out _icon);
            }
            
            gameObject.SetActive(shouldActivate);

            var (txt, spr) = _input.GetKeyGlyph(_key);

            // The icon is used only when the Image exists and a sprite came back; in every other
            // case the text is used.
            if (_icon && spr)
            {
                _icon.Activate().sprite = spr;
                if (_text)
                {
                    _text.Deactivate();
                }
            }
            else
            {
                if (_icon)
                {
                    _icon.Deactivate();
                }

                if (_text)
                {
                    _text.Activate().text = txt;
                }
            }
        }
    }
}
