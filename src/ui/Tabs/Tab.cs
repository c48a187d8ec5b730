/*
 * A tab header that tells a callback when it is clicked and scales its label and image to 1.2
 * while the shared current-tab property equals its Type. Setup must run before clicks do anything:
 * it wires the button, takes over the click sound, finds a label if none was assigned, and
 * subscribes to the current-tab stream. AddTo ties that subscription to this object's lifetime.
 */
using DG.Tweening;
using Extensions;
using System;
using ui;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Tabs
{
    public abstract class Tab<TTabType> : MonoBehaviour
    {
        private const float SELECTED_SCALE = 1.2f;
        private const float SELECT_DURATION = 0.15f;

        [SerializeField] private Image _image;
        [SerializeField] private TMPro.TMP_Text _label;

        public TabsController<TTabType> _myController;
        
        private Button _button;
        private MELDEVO_UI_ClickSfx _clickSfx;

        private IReadOnlyReactiveProperty<TTabType> _currentTab;
        private Action<TTabType> _onTabSelected;

        public abstract TTabType Type { get; }

        public bool IsAvailable => gameObject.activeSelf;

        public void Setup(
            IReadOnlyReactiveProperty<TTabType> currentTab,
            Action<TTabType> onTabSelected,
            TabsController<TTabType> controller)
        {
            _button = GetComponent<Button>();
            _currentTab = currentTab;
            _onTabSelected = onTabSelected;

            _button.SetListener(SelectTabMe);

            // Automatic click playback is turned off; SelectTabMe plays the sound itself, and only
            // when the click actually changes the selection.
            if (TryGetComponent(out _clickSfx))
                _clickSfx.PlayOnClick = false;
            // Searches children including inactive ones, so a label under a hidden child is still
            // found.
            if (!_label)
                _label = GetComponentInChildren<TMPro.TMP_Text>(true);
            currentTab.Subscribe(HandleCurrentTab).AddTo(this);

            _myController = controller;
        }

        public void SelectTabMe()
        {
            // Clicking the tab that is already current does nothing, and so does clicking before
            // Setup has given a callback.
            if (_onTabSelected == null || Is(_currentTab.Value))
                return;
            if (_clickSfx != null)
                GameSounds.Instance.PlayOneShot(_clickSfx.clickSound, default, false);
            _onTabSelected(Type);
        }

        private void HandleCurrentTab(TTabType type)
        {
            var scale = Vector3.one * (Is(type) ? SELECTED_SCALE : 1f);
            // An inactive or disabled tab jumps straight to the new scale, because a tween on it
            // would not play out while it is hidden.
            bool instant = !isActiveAndEnabled;
            ScaleVisual(_label, scale, instant);
            ScaleVisual(_image, scale, instant);
        }

        private static void ScaleVisual(Component visual, Vector3 scale, bool instant)
        {
            if (!visual)
                return;
            var visualTransform = visual.transform;
            // Any running scale tween is stopped first, so a quick reselect does not leave two
            // tweens fighting over the same transform.
            visualTransform.DOKill();
            if (instant)
                visualTransform.localScale = scale;
            else
                visualTransform
                    .DOScale(scale, SELECT_DURATION)
                    .SetEase(Ease.OutQuad)
                    .SetUpdate(true);
        }

        public bool Is(TTabType type) => Type.Equals(type);

        public void SetAvailability(bool isAvailable) => gameObject.SetActive(isAvailable);
    }
}
