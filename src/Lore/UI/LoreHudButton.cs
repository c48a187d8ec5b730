/*
 * Shows the HUD lore notification when the lore service requests it, either at once or after a
 * real-time delay. It fades in and punches its art scale, then after a fixed show time fades out
 * and deactivates. Opening the lore map cancels any pending or visible notification. Timers use
 * real time and tweens ignore time scale, so the notification still plays when Unity's time scale
 * is zero.
 */
using DG.Tweening;
using UnityEngine;
using Zenject;
using UnityTimer;
using UniRx;

namespace Lore.UI
{
    public class LoreHudButton : BaseBehaviour
    {
        [Inject] private ILoreService _loreService;

        [SerializeField]
        private RectTransform _artContainer_0;

        private CanvasGroup _canvasGroup;
        private Timer _timer;
        private Timer _delayTimer;
        /// <summary>
        /// Seconds the notification stays up before its fade-out starts.
        /// </summary>
        private float _showDuration = 2.2f;
        private float _notificationDelay = 2.2f;

        protected override void Construct()
        {
            gameObject.SetActive(false);
            // The subscription is disposed with this object; the Relay listener is removed by hand
            // in OnDestroy.
            _loreService.OnNotificationRequested.Subscribe(HandleNotificationRequest).AddTo(this);
            _loreService.OnLoreMapOpened.AddListener(HandleLoreMapOpened);
            _canvasGroup = GetComponent<CanvasGroup>();
            _canvasGroup.alpha = 0;
        }

        private void HandleLoreMapOpened()
        {
            CancelDelayedNotification();
            ForceDisableLoreNotification();
        }

        private void HandleNotificationRequest(bool delayed)
        {
            // Any pending delayed request is dropped first, so a new request restarts the wait
            // instead of stacking timers.
            CancelDelayedNotification();

            if (!delayed)
            {
                ActivateNotification();
                return;
            }
            
            _delayTimer = Timer.Register(
                duration: _notificationDelay,
                onComplete: ActivateNotification,
                isLooped: false,
                useRealTime: true,
                autoDestroyOwner: this);
        }

        private void CancelDelayedNotification()
        {
            _delayTimer?.Cancel();
            _delayTimer = null;
        }

        private void ActivateNotification()
        {
            _delayTimer = null;

            if (_canvasGroup == null || _artContainer_0 == null)
                return;

            _timer?.Cancel();
            _timer = null;
            // Completing the running tweens snaps them to their end values before the new ones
            // start.
            DOTween.Kill(_canvasGroup, complete: true);
            DOTween.Kill(_artContainer_0, complete: true);
            
            _artContainer_0.localScale = Vector3.one;
            gameObject.SetActive(true);

            // Skipping the fade when the notification is already visible keeps a repeat
            // notification from flickering back to transparent.
            if (_canvasGroup.alpha < 0.99f)
            {
                _canvasGroup.alpha = 0;
                _canvasGroup
                    .DOFade(1f, 0.25f)
                    .SetEase(Ease.OutQuad)
                    .SetUpdate(true);
            }

            _artContainer_0
                .DOPunchScale(new Vector3(1, 1.5f, 0f), 0.25f, 5, 0.5f)
                .SetUpdate(true);
            
            // For a repeat notification while visible, the old timer was cancelled above, so the
            // show time starts over.
            _timer = Timer.Register(
                duration: _showDuration,
                onComplete: () =>
                {
                    // Killing without completing lets the fade-out start from the current alpha.
                    DOTween.Kill(_canvasGroup, complete: false);
                    _canvasGroup
                        .DOFade(0f, 0.25f)
                        .SetEase(Ease.OutQuad)
                        .SetUpdate(true)
                        .OnComplete(ForceDisableLoreNotification);
                },
                isLooped: false,
                useRealTime: true,
                autoDestroyOwner: this);
        }

        /// <summary>
        /// Runs both after the fade-out and when the lore map opens, returning the object to its
        /// hidden start state.
        /// </summary>
        private void ForceDisableLoreNotification()
        {
            _timer?.Cancel();
            _timer = null;

            DOTween.Kill(_canvasGroup, complete: false);
            DOTween.Kill(_artContainer_0, complete: false);

            _canvasGroup.alpha = 0;
            _artContainer_0.localScale = Vector3.one;
            gameObject.SetActive(false);
        }

        protected override void OnDestroy()
        {
            CancelDelayedNotification();

            _timer?.Cancel();
            _timer = null;

            DOTween.Kill(_canvasGroup, complete: false);
            DOTween.Kill(_artContainer_0, complete: false);

            _loreService.OnLoreMapOpened.RemoveListener(HandleLoreMapOpened);
            base.OnDestroy();
        }
    }
}
