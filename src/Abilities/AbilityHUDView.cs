/*
 * HUD slot for one ability. Setup binds the icon, key label, visibility, cooldown fill, use
 * counters, and the not-available and ready effects to the ability's reactive values and events,
 * then returns the view for chaining. Reactive subscriptions are collected in one
 * CompositeDisposable, which Setup clears first and OnDestroy disposes. The event listeners are
 * added directly to the ability.
 */
using System;
using Controls;
using Controls.UI;
using DG.Tweening;
using Extensions;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UnityTimer;
using Zenject;

namespace Abilities
{
    public class AbilityHUDView : BaseBehaviour
    {
        [SerializeField] private Image _icon;
        [SerializeField] private Image _progress;
        [SerializeField] private Image _notAvailable;
        [SerializeField] private GameKeyView _keyView;
        
        [SerializeField] private RectTransform _useCountersContainer;
        [SerializeField, Range(0,1)] private float _noUsesAlpha = 0.7f;
        [SerializeField] private Color _activeCounterColor = Color.white;
        [SerializeField] private Color _inactiveCounterColor = Color.gray;

        private bool _disableCooldownProgress;
        private bool _enablePulseOnReady = true;
        private Image[] _counters;
        private CanvasGroup _canvasGroup;
        private RectTransform _parentRectTransform;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        private Timer timer;
        private Tween _pulseTween;

        public AbilityHUDView Setup(PPRHD_ability_base ability)
        {
            _parentRectTransform = GetComponentInParent<RectTransform>();
            _canvasGroup = GetComponentInChildren<CanvasGroup>();

            // Clearing disposes the subscriptions from any earlier Setup, so a rebound view stops
            // reacting to the previous ability.
            _disposables.Clear();

            _icon.sprite = ability.Sprite;
            _keyView.Key = ability.inputKey;
            _disableCooldownProgress = ability.DisableCooldownProgress;
            _enablePulseOnReady = ability.EnablePulseOnReady;
            
            ability.IsUnlockedRx
                .Subscribe(isUnlocked =>
                {
                    // The slot is shown only while the ability is unlocked and not hidden; the
                    // parent layout is rebuilt so neighbouring slots close the gap.
                    gameObject.SetActive(isUnlocked && !ability.IsHidden);
                    _parentRectTransform.RebuildLayout();
                })
                .AddTo(_disposables);

            // The leg kick takes its fill from a separate fake cooldown progress instead of
            // CooldownProgress.
            if(ability is PPRHD_leg_kick_ability)
            {
                (ability as PPRHD_leg_kick_ability).LegFakeCooldownProgress
                    .Subscribe(progress =>
                    {
                        _progress.SetActive(progress < 1);
                        // The fill shows time remaining: progress 0.25 gives fill 0.75, and the
                        // image hides once progress reaches 1.
                        _progress.fillAmount = 1 - progress;
                    })
                    .AddTo(_disposables);
            }
            else
            {
                ability.CooldownProgress
                    .Subscribe(progress =>
                    {
                        // While uses remain, or when cooldown display is off, the fill is emptied
                        // and its visibility is left unchanged.
                        if (ability.UseCount.Value > 0 || _disableCooldownProgress)
                        {
                            _progress.fillAmount = 0;
                            return;
                        }
                        _progress.SetActive(progress < 1);
                        _progress.fillAmount = 1 - progress;
                    })
                    .AddTo(_disposables);
            }
            
            // Both counts feed the same redraw, so a change to either one refreshes all counters.
            ability.UseCount
                .Subscribe(_ => UpdateUseCounters(ability))
                .AddTo(_disposables);
            
            ability.MaxUseCount
                .Subscribe(_ => UpdateUseCounters(ability))
                .AddTo(_disposables);

            ability.OnAbilityNotAvailable.AddListener(() =>
            {
                _notAvailable.gameObject.SetActive(true);
                // The marker shows for 0.2 seconds; the view is passed to the timer as its owner.
                timer = Timer.Register(0.2f, () => _notAvailable.gameObject.SetActive(false), null, false, true, this);
            });
            
            if (!_disableCooldownProgress && _enablePulseOnReady)
            {
                ability.OnAbilityReady.AddListener(() =>
                {
                    // The ready pulse scales up to 1.5 in 0.1 seconds, then back to normal size in
                    // another 0.1.
                    transform.DOScale(Vector2.one * 1.5f, 0.1f).SetEase(Ease.InOutSine).OnComplete(() =>
                    {
                        transform.DOScale(Vector2.one, 0.1f).SetEase(Ease.InOutSine);
                    });
                });
            }

            return this;
        }

        private void UpdateUseCounters(PPRHD_ability_base ability)
        {
            int uses = ability.UseCount.Value;
            int maximum = ability.MaxUseCount.Value;

            // The whole slot is dimmed to _noUsesAlpha when no uses are left.
            _canvasGroup.alpha = uses > 0 ? 1 : _noUsesAlpha;

            if (_counters == null)
            {
                // Counter images are gathered once, inactive ones included, since later passes
                // deactivate some of them.
                _counters = _useCountersContainer.GetComponentsInChildren<Image>(true);
            }

            for (int i = 0; i < _counters.Length; i++)
            {
                Image counter = _counters[i];

                // Example: maximum 3 with 1 use left shows three counters, the first in the active
                // colour and the other two in the inactive colour, and hides the rest. When
                // ShowUseCounter is false, all counters are hidden.
                if (i < maximum && ability.ShowUseCounter)
                {
                    counter.Activate();

                    bool isActive = i < uses;
                    counter.color = isActive
                        ? _activeCounterColor
                        : _inactiveCounterColor;
                }
                else
                {
                    counter.Deactivate();
                }
            }

            _useCountersContainer.RebuildLayout();
        }

        private void OnDestroy()
        {
            _disposables.Dispose();
        }
    }
}
