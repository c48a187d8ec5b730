/*
 * Builds modal message dialogs step by step on top of BaseWindow. An Open overload sets the text
 * or sprite. Add* calls then copy a hidden button template or turn on a hold-to-confirm view, and
 * the optional Vertical and Alarm calls change the button layout or the message style. Every
 * button press or completed hold runs its callback through InvokeAndClose, which closes the dialog
 * unless the callback already closed or reopened it; a close counter tracks this. Close resets all
 * per-open state, so the next Open starts from the prefab layout. Back never closes a dialog;
 * OnUpdate maps hotkeys to buttons instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Extensions;
using Febucci.UI;
using Febucci.UI.Core;
using Controls;
using Controls.UI;
using Localization;
using TMPro;
using UI.Base;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Dialogs.Base
{
    public class DialogPopupBase<T> : BaseWindow<T>, IDialogPopupBase where T : BaseBehaviour, IDialogPopupBase
    {
        [SerializeField] private Image _image;
        [SerializeField] private GameObject _imageContainer;
        [SerializeField] private TextMeshProUGUI _message;
        [Inject] private FadePanelWholeGame _fadePanelWholeGame;

        [SerializeField] private Color _alarmColor = Color.red;
        [SerializeField] private float _alarmFontScale = 2.25f;
        [SerializeField] private float _alarmShakeAmplitude = 5f;
        [SerializeField] private float _alarmShakeDelay = 0.25f;
        [SerializeField] private float _alarmPulseScale = 1.1f;
        [SerializeField] private float _alarmPulseDuration = 0.6f;
        
        private readonly List<DialogPopupButton> _buttons = new List<DialogPopupButton>();
        private DialogPopupButton _buttonPrefab;
        private HoldKeyView _holdKeyView;
        private RectTransform _layoutGroupTransform;
        private CanvasGroup _canvasGroup;
        private bool _isHoldMode;
        private RectTransform _verticalButtonsContainer;
        private bool _isVertical;
        private TextMeshProUGUI _alarmMessage;

        public override bool CanBeClosedByPressedBack => false;

        protected override void Construct()
        {
            // The button and hold view found in the prefab are kept inactive as templates. This
            // runs before base.Construct, which deactivates the whole window.
            _buttonPrefab = GetComponentInChildren<DialogPopupButton>(true).Deactivate();
            _holdKeyView = GetComponentInChildren<HoldKeyView>(true).Deactivate();
            _canvasGroup = gameObject.AddComponent<CanvasGroup>();
            base.Construct();
        }

        public override T Open(params object[] args)
        {
            // Alpha is set to zero first, so the fade always starts from transparent. A dialog
            // that is already open has its running fade killed and is closed, which discards its
            // buttons.
            _canvasGroup.alpha = 0f;
            if (IsOpened)
            {
                _canvasGroup.DOKill();
                Close();
            }

            // SetUpdate(true) runs the fade on unscaled time, so it still plays while the game is
            // paused.
            _canvasGroup.DOFade(1f, 0.2f).SetEase(Ease.OutQuad).SetUpdate(true);

            if (_imageContainer) _imageContainer.Deactivate();
            if (_message) _message.Deactivate();

            // Arguments are matched by type. A non-empty string becomes the localized message and
            // a non-null sprite fills the image. Other types are ignored here but still passed on
            // to base.Open. If several strings are given, the last one wins.
            foreach (var arg in args)
            {
                switch (arg)
                {
                    case string text when _message && !string.IsNullOrEmpty(text):
                        _message.text = text.Localized();
                        _message.Activate();
                        break;

                    case Sprite image when _image && image:
                        _image.sprite = image;
                        if (_imageContainer) _imageContainer.Activate();
                        break;
                }
            }

            UpdateLayout();

            return base.Open(args);
        }

        /// <summary>
        /// Caches the first VerticalLayoutGroup found under the dialog, then forces an immediate
        /// rebuild so that size changes from text, image or buttons take effect in the same frame.
        /// </summary>
        private void UpdateLayout()
        {
            if (_layoutGroupTransform == null)
            {
                var layoutGroup = GetComponentInChildren<VerticalLayoutGroup>(true);
                _layoutGroupTransform = layoutGroup.GetComponent<RectTransform>();
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(_layoutGroupTransform);
        }

        /// <summary>
        /// Text-only shortcut. Unlike the params overload, it neither resets the alpha nor starts a
        /// fade, and it shows the message even when the text is empty.
        /// </summary>
        public IDialogPopupBase Open(string text)
        {
            if (IsOpened) Close();

            if (_imageContainer) _imageContainer.Deactivate();
            if (_message)
            {
                _message.text = text.Localized();
                _message.Activate();
            }

            UpdateLayout();

            // Calls BaseWindow<T>.Open directly, bypassing this class's override. The cast of the
            // T result holds because T is constrained to IDialogPopupBase.
            return (IDialogPopupBase)base.Open();
        }

        protected override void OnUpdate()
        {
            // Walks the buttons from newest to oldest, so if two buttons share a hotkey the one
            // added last fires. The upper-bound check and the break cover a callback that closes
            // the dialog and empties the list.
            for (var i = _buttons.Count - 1; i >= 0 && i < _buttons.Count; i--)
            {
                var button = _buttons[i];

                if (!button.HotKeys.Any(hotKey => GameInput.GetKeyDown(hotKey)))
                    continue;

                button.Select();
                break;
            }
        }

        /// <summary>
        /// Produces a localized question with Yes on Continue and No on Back. Either button closes
        /// the dialog, and only Yes runs the callback.
        /// </summary>
        public IDialogPopupBase OpenAreYouSure(Action yesCallback) =>
            Open("ask_are_you_sure")
                .AddYes(yesCallback)
                .AddNo();
        
        /// <summary>
        /// Calling this again while the dialog is open changes nothing. The container is created
        /// once and reused on later opens, since Close switches back to the horizontal row.
        /// </summary>
        public IDialogPopupBase Vertical()
        {
            if (_isVertical)
                return this;

            // The template's parent is the horizontal row that holds buttons by default.
            var horizontal = _buttonPrefab.transform.parent;

            if (_verticalButtonsContainer == null)
                _verticalButtonsContainer = CreateVerticalButtonsContainer(horizontal);

            _isVertical = true;

            horizontal.Deactivate();
            _verticalButtonsContainer.Activate();
            UpdateLayout();

            return this;
        }

        private static RectTransform CreateVerticalButtonsContainer(Transform horizontal)
        {
            // The new container takes the row's layer and is placed right after the row. It copies
            // the row's spacing, or uses 20 if the row has no layout group. Child control and
            // expansion are off, so buttons keep their own sizes.
            var go = new GameObject("VerticalButtonsContainer", typeof(RectTransform), typeof(VerticalLayoutGroup))
            {
                layer = horizontal.gameObject.layer
            };

            var rt = (RectTransform)go.transform;
            rt.SetParent(horizontal.parent, false);
            rt.SetSiblingIndex(horizontal.GetSiblingIndex() + 1);

            var hLayout = horizontal.GetComponent<HorizontalOrVerticalLayoutGroup>();
            var vLayout = go.GetComponent<VerticalLayoutGroup>();

            vLayout.spacing = hLayout != null ? hLayout.spacing : 20f;
            vLayout.childAlignment = TextAnchor.MiddleCenter;
            vLayout.childControlWidth = false;
            vLayout.childControlHeight = false;
            vLayout.childForceExpandWidth = false;
            vLayout.childForceExpandHeight = false;

            return rt;
        }

        /// <summary>
        /// Needs a message. Copies the current text into a larger, recolored, shaking clone and
        /// hides the original. Because a later Open writes to the original, Alarm must be called
        /// after the text is set.
        /// </summary>
        public IDialogPopupBase Alarm()
        {
            if (!_message)
                return this;

            if (_alarmMessage == null)
                _alarmMessage = CreateAlarmMessage();

            _alarmMessage.text = _message.text;

            _message.Deactivate();
            _alarmMessage.Activate();

            UpdateLayout();
            StartAlarmPulse();

            return this;
        }

        private void StartAlarmPulse()
        {
            var tr = _alarmMessage.transform;
            // Kills any previous pulse first so repeated calls do not stack scale tweens. A loop
            // count of -1 with Yoyo scales up and back indefinitely, and SetLink ends the tween
            // when the clone is destroyed.
            tr.DOKill();
            tr.localScale = Vector3.one;
            tr.DOScale(_alarmPulseScale, _alarmPulseDuration)
                .SetEase(Ease.InOutSine)
                .SetLoops(-1, LoopType.Yoyo)
                .SetUpdate(true)
                .SetLink(_alarmMessage.gameObject);
        }

        private TextMeshProUGUI CreateAlarmMessage()
        {
            // The source is deactivated during Instantiate so the clone starts inactive, then the
            // original's active state is restored. Alarm activates the clone itself.
            var wasActive = _message.gameObject.activeSelf;
            _message.Deactivate();

            var clone = Instantiate(_message, _message.transform.parent);

            if (wasActive) _message.Activate();

            clone.name = "AlarmMessage";
            clone.transform.SetSiblingIndex(_message.transform.GetSiblingIndex() + 1);

            if (clone.TryGetComponent<GlyphHelper>(out var glyphHelper))
                DestroyImmediate(glyphHelper);

            clone.color = _alarmColor;
            clone.fontSize = _message.fontSize * _alarmFontScale;

            // Invariant culture keeps a dot as the decimal separator, so with the default fields
            // the tag reads "shake a=5 d=0.25" even under a comma-decimal culture.
            var amplitude = _alarmShakeAmplitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
            var delay = _alarmShakeDelay.ToString(System.Globalization.CultureInfo.InvariantCulture);

            var animator = clone.gameObject.AddComponent<TextAnimator_TMP>();
            // No appearance effect is set, so the text appears at once and only the shake behavior
            // runs.
            animator.DefaultAppearancesTags = Array.Empty<string>();
            animator.DefaultBehaviorsTags = new[] { $"shake a={amplitude} d={delay}" };

            return clone;
        }

        public IDialogPopupBase AddButton(string text, Action callback = null, params GameKey[] hotKeys)
        {
            // In vertical mode, buttons go into the vertical container; otherwise null is passed
            // as the parent.
            var parent = _isVertical ? _verticalButtonsContainer : null;

            var button = _buttonPrefab.Copy(parent)
                .Setup(text, () => InvokeAndClose(callback), DiContainer, hotKeys)
                .AddTo(_buttons);

            // Buttons added after AddHoldAnyKey are also kept out of navigation.
            if (_isHoldMode)
                ExcludeFromNavigation(button);

            Navigation.UpdateTargetsList();

            return this;
        }

        /// <summary>
        /// Incremented on every Close. InvokeAndClose compares it before and after the callback.
        /// </summary>
        private int _closeCount;

        private void InvokeAndClose(Action callback)
        {
            // Suppose the count is 3. If the callback reopens this dialog, Open calls Close, the
            // count becomes 4, and the new content stays. If the callback does nothing, the count
            // stays at 3 and this Close runs.
            var before = _closeCount;
            callback?.Invoke();
            if (before == _closeCount)
                Close();
        }

        public IDialogPopupBase AddHoldAnyKey(Action callback = null, float? duration = null)
        {
            // Hold mode takes existing buttons out of navigation, but they still respond to clicks
            // and hotkeys. The view's completion goes through InvokeAndClose like a button press.
            _isHoldMode = true;

            _buttons.ForEach(ExcludeFromNavigation);
            Navigation.UpdateTargetsList();

            // A null duration is passed through unchanged; Close also resets the duration to null.
            _holdKeyView.SetDuration(duration);
            _holdKeyView.Activate();
            _holdKeyView.SetOnComplete(() => InvokeAndClose(callback));

            return this;
        }

        public IDialogPopupBase AddOk(Action callback = null) =>
            AddButton(LocalizationService.Localized("ok"), callback, GameKey.Continue);

        public IDialogPopupBase AddYes(Action callback = null) =>
            AddButton(LocalizationService.Localized("yes"), callback, GameKey.Continue);

        public IDialogPopupBase AddNo(Action callback = null) =>
            AddButton(LocalizationService.Localized("no"), callback, GameKey.Back);

        public IDialogPopupBase AddHold(Action callback = null, float? duration = null) =>
            AddHoldAnyKey(callback, duration);

        private static void ExcludeFromNavigation(DialogPopupButton button)
        {
            // Disables only the first NavigationTarget found under the button.
            var nav = button.GetComponentInChildren<UI.Navigation.NavigationTarget>(true);
            if (nav != null)
                nav.enabled = false;
        }

        public override void Close()
        {
            // Counted first so that a callback running InvokeAndClose sees this close.
            _closeCount++;

            if (_alarmMessage != null)
            {
                _alarmMessage.transform.DOKill();
                _alarmMessage.transform.localScale = Vector3.one;

                _alarmMessage.Deactivate();
            }

            // Copied buttons are destroyed, not reused, and the list is emptied right away so
            // later Add calls start from zero.
            foreach (var button in _buttons)
                Destroy(button.gameObject);
            _buttons.Clear();

            _isHoldMode = false;

            if (_isVertical)
            {
                _isVertical = false;
                if (_verticalButtonsContainer != null)
                    _verticalButtonsContainer.Deactivate();
                // Shows the horizontal row again, so the next dialog starts in the default layout.
                if (_buttonPrefab != null)
                    _buttonPrefab.transform.parent.Activate();
            }

            _holdKeyView.SetDuration(null);
            _holdKeyView.Deactivate();

            // The base close runs last, after all dialog state is reset, and publishes the closed
            // event.
            base.Close();
        }
    }
}
