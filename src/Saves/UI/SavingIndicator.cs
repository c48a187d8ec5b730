/*
 * Shows a localized saving label when the profile reports an auto save, manual save or checkpoint,
 * and fades it out after saving ends. When IsSaving turns false, the label waits _delay seconds,
 * fades alpha to zero over _duration seconds, then deactivates. With the defaults of 2 and 2, it
 * stays fully visible for two seconds and is gone four seconds after saving ends. Subscriptions
 * are disposed together with this object.
 */
using Progress;
using UniRx;
using Zenject;
using TMPro;
using UnityEngine;
using DG.Tweening;
using Localization;

namespace Saves.UI
{
    public class SavingIndicator : MonoBehaviour
    {
        [SerializeField] private float _delay = 2;
        [SerializeField] private float _duration = 2;

        private Tween _tween;
        private TextMeshProUGUI _text;
        private CanvasGroup _canvasGroup;
        private bool _armed;

        private float Alpha
        {
            get => _canvasGroup.alpha;
            set => _canvasGroup.alpha = value;
        }

        [Inject]
        private void Construct(IGameProfile gameProfile)
        {
            _text = GetComponentInChildren<TextMeshProUGUI>();
            _canvasGroup = GetComponentInChildren<CanvasGroup>();
            // Starts hidden; it first becomes visible on a matching save event.
            gameObject.SetActive(false);

            gameProfile.OnSave.Where(s => s is SaveType.AutoSave or SaveType.Save or SaveType.AutoCheckpoint)
                       .Subscribe(_ => Show())
                       .AddTo(this);
            // Every false value triggers Hide, but _armed limits the fade to cases that followed a
            // Show.
            gameProfile.IsSaving.Where(s => !s)
                       .Subscribe(_ => Hide()).AddTo(this);
        }

        private void Show()
        {
            _armed = true;
            // Stops any running fade, so a save that starts mid-fade brings the label back to full
            // opacity.
            _tween?.Kill();
            gameObject.SetActive(true);
            _text.text = LocalizationService.Localized("auto_save_indicator");
            Alpha = 1f;
        }

        private void Hide()
        {
            // Ignores a finished save that was never shown, and keeps a second false value from
            // restarting the fade.
            if (!_armed)
                return;

            _armed = false;
            _tween?.Kill();
            _tween = DOTween.To(() => Alpha, v => Alpha = v, 0, _duration)
                   .SetDelay(_delay)
                   .SetEase(Ease.Linear)
                   .SetUpdate(true) // работает на паузе тоже
                   .OnComplete(() => gameObject.SetActive(false));
        }

        /// <summary>
        /// Kills the tween so its callbacks do not touch a destroyed object.
        /// </summary>
        private void OnDestroy() => _tween?.Kill();
    }
}
