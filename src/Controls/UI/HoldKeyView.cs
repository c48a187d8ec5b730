/*
 * Hold-to-confirm widget. While the hold key is down, progress climbs from 0 to 1 over Duration
 * seconds of unscaled time, and it drains at the same rate when the key is released. Reaching 1
 * suppresses input and runs the completion callback once. The fill image follows progress through
 * a reactive subscription, and with autoHide the CanvasGroup's alpha follows it too.
 */
using System;
using DG.Tweening;
using Extensions;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

namespace Controls.UI
{
    public class HoldKeyView : MonoBehaviour
    {
        [SerializeField] private GameKey _holdKey = GameKey.Continue;
        [SerializeField] private float _fulfillDuration = 3;
        [Inject] private IInput _input;
        [SerializeField] private bool SupressHoldLoading;

        [Space]
        [SerializeField] private Image _progress;
        [SerializeField] private bool autoHide;
        [SerializeField] private bool autoUpdateText = true;
        [SerializeField] private UnityEvent _onComplete;
        private readonly ReactiveProperty<float> _holdProgress = new();

        [SerializeField] private TextMeshProUGUI _text;
        
        /// <summary>
        /// Once this is true, Update stops entirely; only OnEnable or OnDisable reset progress to
        /// 0.
        /// </summary>
        public bool IsCompleted => _holdProgress.Value >= 1;
        
        private float Duration => _durationOverride ?? _fulfillDuration;
        private CanvasGroup _canvasGroup;
        private Tween _appearTween;

        [Inject]
        private void Construct()
        {
            _holdProgress.Subscribe(v => _progress.fillAmount = v).AddTo(this);
        }

        public HoldKeyView Show(Action onComplete)
        {
            gameObject.Activate();
            SetOnComplete(onComplete);

            return this;
        }
        
        public HoldKeyView Hide()
        {
            gameObject.Deactivate();
            return this;
        }

        /// <summary>
        /// Only runtime listeners are removed, so listeners set in the inspector stay. onComplete
        /// must not be null.
        /// </summary>
        public HoldKeyView SetOnComplete(Action onComplete)
        {
            _onComplete.RemoveAllListeners();
            _onComplete.AddListener(onComplete.Invoke);
            return this;
        }
        
        private bool _waitingForRelease;
        private float? _durationOverride;

        /// <summary>
        /// Null restores the serialized _fulfillDuration.
        /// </summary>
        public HoldKeyView SetDuration(float? duration)
        {
            _durationOverride = duration;
            return this;
        }

        void Update()
        {
            if (IsCompleted || _input == null)
            {
                return;
            }
            var holdPressed = _input.GetKey(_holdKey);
            if (_waitingForRelease)
            {
                if (!holdPressed)
                {
                    _waitingForRelease = false;
                } 
                return;
            }
            if (!holdPressed)
            {
                // Example: with Duration 3 at 60 frames per second, progress moves about 0.0056
                // per frame, so a full fill takes 3 seconds of holding. A Duration of 0 jumps
                // straight to 0 or 1.
                _holdProgress.Value = Mathf.Clamp01(_holdProgress.Value - Time.unscaledDeltaTime / Duration);
                if (autoHide)
                {
                    // Needs a CanvasGroup on this GameObject, which is fetched in OnEnable.
                    _canvasGroup.alpha = Mathf.Lerp(0, 1, _holdProgress.Value);
                }
                return;
            }
            var wasComplete = IsCompleted;
            _holdProgress.Value = Mathf.Clamp01(_holdProgress.Value + Time.unscaledDeltaTime / Duration);
            if (autoHide)
            {
                _canvasGroup.alpha = Mathf.Lerp(0, 1, _holdProgress.Value);
            }
            if (IsCompleted && !wasComplete)
            {
                var suppressFrames = SupressHoldLoading ? 5 : 5;
                _input.SuppressOneFrame(suppressFrames);

                _onComplete.Invoke();
            }
        }

        private void OnEnable()
        {
            _holdProgress.Value = 0;
            // A press that is already held when the view appears must be released before it can
            // count.
            _waitingForRelease = true;

            _canvasGroup ??= GetComponent<CanvasGroup>();
            
            _appearTween?.Kill();
        }

        private void OnDisable()
        {
            _holdProgress.Value = 0;
            _appearTween?.Kill();
            _appearTween = null;
        }
    }
}
