/*
 * Base for UI windows that are shown by activating their GameObject and are tracked by an injected
 * game UI service. Construct hides the object and attaches a navigation component. BaseOpen
 * activates the object, registers it with GameUI, records the frame and notifies child widgets.
 * Close undoes these steps and publishes the window on a static subject that every window shares;
 * SetOnClosed filters that stream down to one instance. Update handles Back only for the current
 * window and only after its first frames, then hands off to OnUpdate. Overlap callbacks disable
 * navigation and hotkeys, and they hide the window through a CanvasGroup when a subclass opts in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using Installers.Base;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using Controls;
using Controls.UI;
using UI.Navigation;
using Zenject;

namespace UI.Base
{
    public class BaseWindow : BaseBehaviour, IBindable
    {
        [Inject] private ICursorUI _cursorUI;

        [Inject] protected IInput GameInput { get; private set; }
        [Inject] protected IGameUI GameUI { get; private set; }

        /// <summary>
        /// Because this field is static, one stream carries the close events of every window. Each
        /// subscriber filters it for its own instance.
        /// </summary>
        private static Subject<BaseWindow> _onClosed = new Subject<BaseWindow>();

        protected IReadOnlyReactiveProperty<GameInputSource> InputSource => GameInput.InputSource;

        public IWindowNavigation Navigation { get; private set; }

        public bool IsOpened => gameObject.activeSelf;
        public bool IsCurrentWindow => GameUI.CurrentWindow.Value == this;

        private bool IsRegistered => GameUI != null && GameUI.OpenedWindows.Contains(this);

        protected bool IsDestroying { get; private set; }

        public virtual bool CanBeClosedByPressedBack => true;
        public virtual bool PausesGameplay => true;

        protected virtual bool HidesWhenOverlapped => false;

        public virtual Type StateToRun => !PausesGameplay ? null : typeof(StateMachine.States.PauseState);

        public bool LocksCursor => this is GameplayUI or RadialMenu or Survival.UI.SurvivalModeGameplayUI or CinematicUI;

        public bool EnablesGameplayInput => this is GameplayUI or RadialMenu or Survival.UI.SurvivalModeGameplayUI;

        public bool EnablesCameraInput => this is GameplayUI or Survival.UI.SurvivalModeGameplayUI;

        private int _uncoveredAtFrame = -1;
        private int _openedAtFrame;

        /// <summary>
        /// A window opened at frame 100 is still "just opened" at frames 100 and 101. A Back press
        /// on either of those frames neither closes it nor reaches OnUpdate.
        /// </summary>
        private bool IsJustOpened => Time.frameCount - _openedAtFrame <= 1;

        /// <summary>
        /// Matches only the frame on which OnOverlapEnded ran, so Back is ignored on that one
        /// frame.
        /// </summary>
        private bool IsJustUncovered => Time.frameCount == _uncoveredAtFrame;

        protected override void Construct()
        {
            base.Construct();

            gameObject.SetActive(false);
            Navigation = gameObject.AddComponent<WindowNavigation>().Inject(DiContainer);
        }

        /// <summary>
        /// When once is true, Take(1) ends the subscription after the first close. AddTo ties the
        /// subscription to this window's lifetime. Callers can dispose the returned handle to stop
        /// listening earlier.
        /// </summary>
        public IDisposable SetOnClosed(Action callback, bool once = true)
        {
            IObservable<BaseWindow> window = _onClosed.Where(w => w == this);
            if (once)
                window = window.Take(1);
            return window.Subscribe(_ => callback()).AddTo(this);
        }

        protected void BaseOpen()
        {
            if (IsOpened)
            {
                Debug.LogWarning($"The window {name} is already opened.", this);
                return;
            }

            gameObject.SetActive(true);

            // When input is not a gamepad, any selected UI object is cleared. With a gamepad, the
            // current selection stays.
            if (EventSystem.current != null && GameInput is { IsGamepad: false })
                EventSystem.current.SetSelectedGameObject(null);

            Navigation.Enabled = true;
            GameUI.OnWindowOpened(this);
            _openedAtFrame = Time.frameCount;

            // Widgets, including inactive ones, are gathered on the first open and the list is
            // reused after that. Widgets added under the window later are not notified.
            _widgets ??= GetComponentsInChildren<IWindowWidget>(true).ToList();

            foreach (var widget in _widgets)
                widget.OnWindowOpened();
        }

        private List<IWindowWidget> _widgets;

        public virtual void Close()
        {
            // Returns early only when the window is both inactive and unregistered. A window that
            // is hidden but still listed in GameUI still goes through the full close.
            if (!IsOpened && !IsRegistered)
                return;

            _widgets?.ForEach(w => w.OnWindowClosed());

            gameObject.SetActive(false);
            // Restores the overlap-hidden alpha and raycast state, so the next open does not start
            // invisible.
            SetHiddenByOverlap(false);
            if (!IsDestroying)
                _onClosed.OnNext(this);
            GameUI.OnWindowClosed(this);
        }

        private void Update()
        {
            // Does nothing outside play mode, when another window is current, or during the two
            // frames after opening.
            if (!Application.isPlaying || !IsCurrentWindow || IsJustOpened)
                return;

            // Back closes the window only if the subclass allows it, the window was not uncovered
            // this same frame, and the cursor is not over switchable UI. After closing, OnUpdate
            // is skipped for that frame.
            if (GameInput.GetKeyDown(GameKey.Back) &&
                CanBeClosedByPressedBack &&
                !IsJustUncovered &&
                !_cursorUI.IsOverSwitchableUI)
            {
                Sfx.UI_Select.PlayOneShot();
                Close();
                return;
            }

            OnUpdate();
        }

        protected virtual void OnUpdate()
        {
        }

        public virtual void OnOverlapStarted()
        {
            SetEnabledState(false);
            SetHiddenByOverlap(true);
        }

        public virtual void OnOverlapEnded()
        {
            // Records this frame so that Update ignores Back while the covering window is closing.
            _uncoveredAtFrame = Time.frameCount;
            SetEnabledState(true);
            SetHiddenByOverlap(false);
        }

        private CanvasGroup _overlapGroup;
        private bool _isHiddenByOverlap;
        private float _alphaBeforeOverlap;
        private bool _blocksRaycastsBeforeOverlap;

        /// <summary>
        /// Does nothing unless the subclass opts in and the state actually changes. This check
        /// keeps a second hide from overwriting the saved alpha with 0.
        /// </summary>
        private void SetHiddenByOverlap(bool hidden)
        {
            if (!HidesWhenOverlapped || _isHiddenByOverlap == hidden)
                return;

            // Reuses an existing CanvasGroup if there is one; otherwise adds one the first time it
            // is needed.
            if (_overlapGroup == null && !TryGetComponent(out _overlapGroup))
                _overlapGroup = gameObject.AddComponent<CanvasGroup>();

            _isHiddenByOverlap = hidden;

            if (hidden)
            {
                _alphaBeforeOverlap = _overlapGroup.alpha;
                _blocksRaycastsBeforeOverlap = _overlapGroup.blocksRaycasts;

                _overlapGroup.alpha = 0f;
                _overlapGroup.blocksRaycasts = false;
            }
            else
            {
                _overlapGroup.alpha = _alphaBeforeOverlap;
                _overlapGroup.blocksRaycasts = _blocksRaycastsBeforeOverlap;
            }
        }

        private void SetEnabledState(bool isEnabled)
        {
            Navigation.Enabled = isEnabled;

            // Looks up children, including inactive ones, on each call, so hotkeys added since the
            // window opened are covered too.
            foreach (var hotKey in GetComponentsInChildren<HotKey>(true))
                hotKey.enabled = isEnabled;
        }

        private void OnDestroy()
        {
            IsDestroying = true;

            // Closes only a window that is still open or registered, and only in play mode.
            if (IsOpened || IsRegistered)
            {
                if (Application.isPlaying)
                {
                    // Close publishes nothing while destroying, so other windows keep their
                    // subscribers.
                    Close();
                }
            }
        }

        protected T GetArgument<T>(params object[] args) => args.GetArgument<T>();

        protected bool TryGetArgument<T>(out T argument, params object[] args) =>
            args.TryGetArgument(out argument);
    }

    public class BaseWindow<T> : BaseWindow where T : BaseBehaviour
    {
        public virtual T Open(params object[] args)
        {
            BaseOpen();
            // The cast goes through object because BaseWindow cannot be converted to T directly.
            // It throws InvalidCastException if T is not this window's actual type.
            return (T)(object)this;
        }
    }
}
