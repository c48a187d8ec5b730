/*
 * Shows a text hint for one LevelStateTarget and plays a completion animation when the target
 * becomes unavailable. Setup caches the text and slider and subscribes to availability. It then
 * either shows the localized hint or, for Group targets whose text has a placeholder, formats it
 * with completed and total sub-target counts. LateUpdate refreshes those counts only when they
 * change. The completion run fills the slider, waits a second of unscaled time and deactivates the
 * object; OnDisable drops the subscription.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Extensions;
using Localization;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gameplay.UI
{
    public class LevelTargetHint : MonoBehaviour
    {
        [SerializeField, HideInInspector] private TextMeshProUGUI _text;
        [SerializeField, HideInInspector] private Slider _slider;

        public LevelStateTarget Target { get; private set; }
        CompositeDisposable _disposables;
        /// <summary>
        /// Reset to default in Setup and replaced wholesale when the completion animation starts.
        /// </summary>
        State _state;

        private struct State
        {
            public bool PlayingCompleteAnimation;
            public int CompleteTargetsCount;
            public int TotalTargetsCount;
            public bool ContainsCounter;
        }

        public LevelTargetHint Setup(LevelStateTarget target)
        {
            _text ??= GetComponentInChildren<TextMeshProUGUI>(true);
            _slider ??= GetComponentInChildren<Slider>(true);

            Target = target;
            _state = default;
            _disposables = new();
            Target.IsAvailableRx.Subscribe(HandleAvailability).AddTo(_disposables);
            var localizedText = target.Hint.Localized();
            // A '{' in the localized text marks it as a format string that takes the counters.
            _state.ContainsCounter = localizedText.Contains('{');
            if (Target.TargetType == LevelStateTarget.Type.Group && _state.ContainsCounter)
            {
                // -1 never equals a real count, so the first TryUpdateGroupCounters always formats
                // the text.
                _state.CompleteTargetsCount = -1;
                TryUpdateGroupCounters();
            }
            else
            {
                SetText(localizedText);
            }

            _slider.Deactivate();
            // The tween's end colour is captured first; OnStart then sets alpha to 0, so the text
            // fades in over one second.
            _text.DOColor(_text.color, 1f)
                .OnStart(() => { _text.color = _text.color.WithAlpha(0f); }).SetEase(Ease.OutBounce);
            transform.SetAsLastSibling();
            return this;
        }

        private void LateUpdate()
        {
            TryUpdateGroupCounters();
        }

        private void TryUpdateGroupCounters()
        {
            if (Target.TargetType != LevelStateTarget.Type.Group || !_state.ContainsCounter)
            {
                return;
            }
            
            var subTargets = Target.SubTargets;
            // Unavailable sub-targets count as complete: 3 of 5 unavailable gives Localized(3, 5).
            var complete = subTargets.Count(s => !s.IsAvailable);
            var total = subTargets.Count;
            if (complete != _state.CompleteTargetsCount || total != _state.TotalTargetsCount)
            {
                _state.CompleteTargetsCount = complete;
                _state.TotalTargetsCount = total;
                var text = Target.Hint.Localized(complete, total);
                // With no sub-targets, the literal 0/0 is stripped from the formatted text.
                if (complete == 0 && total == 0)
                {
                    text = text.Replace("0/0", string.Empty);
                }

                SetText(text);
            }
        }

        private void SetText(string text)
        {
            _text.text = text;
        }
        
        private void HandleAvailability(bool isAvailable)
        {
            if (!isAvailable)
            {
                TryUpdateGroupCounters();
                PlayCompleteAnimation().Forget();
            }
        }

        public async UniTask PlayCompleteAnimation()
        {
            // A second call waits for the running animation instead of starting another.
            if (_state.PlayingCompleteAnimation)
            {
                await UniTask.WaitWhile(() => _state.PlayingCompleteAnimation);
                return;
            }

            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            // Replacing the struct also sets ContainsCounter to false, so LateUpdate stops
            // changing the text from here on.
            _state = new()
            {
                PlayingCompleteAnimation = true
            };
            _slider.value = 0f;
            _slider.Activate();
            await _slider.DOValue(1f, 0.5f).SetEase(Ease.InOutCubic).SetUpdate(true).AwaitCompletion();
            // The unscaled delay and SetUpdate(true) let the animation finish while timeScale is
            // 0.
            await UniTask.Delay(TimeSpan.FromSeconds(1f), DelayType.UnscaledDeltaTime);
            _state.PlayingCompleteAnimation = false;
            this.Deactivate();
        }

        private void OnDisable()
        {
            // The subscription is recreated only by the next Setup.
            _disposables?.Dispose();
            _disposables = null;
            _text.DOKill();
        }
    }
}
