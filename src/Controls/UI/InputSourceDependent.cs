/*
 * Enables every Graphic under this object, inactive ones included, except while the current input
 * source equals _hideOn, when it disables them. The Graphic list is collected once, and the
 * subscription lives from OnEnable to OnDisable. If _input is not injected yet at enable, nothing
 * is subscribed for that enable.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Image = UnityEngine.UI.Image;

namespace Controls.UI
{
    /// <summary>
    /// Attach this monobehaviour to the object that dependent on input source to toggle other component
    /// </summary>
    public class InputSourceDependent: MonoBehaviour
    {
        [Inject] IInput _input;
        [SerializeField] private GameInputSource _hideOn;
        private IDisposable _disposable;
        private Graphic[] _graphics;
        
        private void OnEnable()
        {
            _graphics ??= GetComponentsInChildren<Graphic>(true);
            if (_input == null)
            {
                return;
            }
            _disposable = _input.InputSource.Subscribe(source =>
            {
                var value = source != _hideOn;
                foreach (var graphic in _graphics)
                {
                    graphic.enabled = value;
                }
            });
        }

        private void OnDisable()
        {
            _disposable?.Dispose();
        }
    }
}
