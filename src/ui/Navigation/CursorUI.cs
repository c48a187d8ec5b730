/*
 * Drives a navigation cursor that follows the focused NavigationTarget. FocusTarget reparents the
 * cursor under the target's cursor transform, picks the text and frame to wrap, and sends pointer
 * enter or exit events to buttons and toggles. LateUpdate then eases position, size and padding
 * toward those bounds each frame. UpdateInput reads game keys: it clicks buttons and toggles, and
 * for sliders and dropdowns it toggles an edit mode in which left and right change the value, with
 * arrow feedback and accelerating hold-repeat on sliders. The smoothed center and size live in the
 * parent's local space and are shared by FocusTarget and LateUpdate, so the cursor only moves
 * after FocusTarget has set a target.
 */
using System.Collections.Generic;
using Controls;
using Extensions;
using Installers.Base;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;

namespace UI.Navigation
{
    public class CursorUI : BaseBehaviour, ICursorUI, IBindable
    {
        /// <summary>
        /// Rate of the exponential follow in LateUpdate; at 16 and 60 fps each frame closes about
        /// 23% of the remaining gap.
        /// </summary>
        [SerializeField] private float _followSpeed = 16.0f;
        /// <summary>
        /// Horizontal padding added on each side when the cursor wraps a text, in sizeDelta units
        /// that LateUpdate keeps at root-canvas scale.
        /// </summary>
        [SerializeField] private float _textPadding = 35;
        
        [Inject] private IInput _input;
        [Inject] private IGameInputMapper _gameInputMapper;

        [SerializeField] private GameObject _cursorIcon;
        [SerializeField] private Button _leftArrow;
        [SerializeField] private Button _rightArrow;

        /// <summary>
        /// Scratch lists shared by every instance so the child searches don't allocate; each search
        /// clears its list when done.
        /// </summary>
        private static readonly List<TMP_Text> _textsBuffer = new();
        private static readonly List<Image> _imagesBuffer = new();

        private RectTransform _rectTransform;

        /// <summary>
        /// Looked up once and cached; Unity's null check fetches it again if the cached component
        /// was destroyed.
        /// </summary>
        private RectTransform RectTransform =>
            _rectTransform ? _rectTransform : (_rectTransform = GetComponent<RectTransform>());

        /// <summary>
        /// Hold-repeat timing for sliders in seconds: the first repeat comes after the delay, then
        /// intervals shrink from the start value to the minimum over the ramp time.
        /// </summary>
        private const float HoldRepeatDelay = 0.4f;
        private const float HoldRepeatStartInterval = 0.1f;
        private const float HoldRepeatMinInterval = 0.01f;
        private const float HoldRepeatRampTime = 2.0f;

        /// <summary>
        /// True while a slider or dropdown is being edited; FocusTarget always clears it.
        /// </summary>
        private bool _isEditMode;
        private float _holdStartTime;
        private float _nextHoldRepeatTime;

        public NavigationTarget CurrentTarget { get; private set; }

        private bool IsSwitchableTarget =>
            CurrentTarget && CurrentTarget.Target is Slider or TMP_Dropdown;

        public bool IsOverSwitchableUI => IsSwitchableTarget && _isEditMode;
        public bool IsOverButton => CurrentTarget && CurrentTarget.Target is Button or Toggle;

        /// <summary>
        /// Both axes lock only while editing, so left and right change the value instead of moving
        /// focus.
        /// </summary>
        public bool IsLockedHorizontally => IsOverSwitchableUI;
        public bool IsLockedVertically => IsOverSwitchableUI;


        [SerializeField] private Canvas _cursorCanvas;

        /// <summary>
        /// Starts true so the first focus jumps straight onto the target instead of sliding in.
        /// </summary>
        private bool _snapToTarget = true;
        /// <summary>
        /// Text and optional frame the cursor wraps instead of the whole target rect, plus the root
        /// canvas whose scale LateUpdate compensates against.
        /// </summary>
        private TMP_Text _targetText;
        private Image _targetFrame;
        private Transform _rootCanvas;
        private bool _hasTarget;

        /// <summary>
        /// Smoothed cursor state in the local space of CursorTransform; LateUpdate eases these
        /// values and writes them to the RectTransform.
        /// </summary>
        private Vector2 _center;
        private Vector2 _size;
        private float _padding;

        protected override void Construct()
        {
            base.Construct();

            this.Deactivate();
            
            // Lets the cursor canvas keep its own sorting order instead of inheriting its
            // parent's, because it gets reparented under arbitrary targets.
            _cursorCanvas.overrideSorting = true;

            if (!TryGetComponent(out LayoutElement layoutElement))
                layoutElement = gameObject.AddComponent<LayoutElement>();
            
            // Keeps layout groups on the target from positioning or sizing the cursor once it is
            // parented there.
            layoutElement.ignoreLayout = true;

            // Anchors must stay at (.5, .5) even under an ignoring LayoutElement, otherwise anchoredPosition
            // (always driven with local-space coordinates) ends up depending on rectTransform.rect. On repeat target
            // selection the previous cursor child remains under the new target for a moment, its Canvas stretches the
            // target RectTransform, and anchoredPosition misses the position computed in local space.
            RectTransform.anchorMin = RectTransform.anchorMax = RectTransform.pivot = new Vector2(0.5f, 0.5f);
        }
        
        protected override void OnDisable()
        {
            base.OnDisable();
            // A re-enabled cursor jumps to its next target instead of sliding from where it was
            // hidden.
            _snapToTarget = true;
        }

        public void FocusTarget(NavigationTarget target)
        {
            CurrentTarget = target;

            // Clearing edit mode makes isSwitchableTarget below false, so the arrows hide and the
            // icon shows unless the target sets HideCursorIcon.
            _isEditMode = false;
            
            var isSwitchableTarget = IsOverSwitchableUI;
            _cursorIcon.SetActive(!isSwitchableTarget && (!target || !target.HideCursorIcon));
            _leftArrow.SetActive(isSwitchableTarget);
            _rightArrow.SetActive(isSwitchableTarget);

            // No target, no selectable, or an ignored target: hide the icon and stop LateUpdate
            // from moving the cursor, while CurrentTarget stays set.
            if (target == null || target.Target == null || target.IgnoreThisTarget)
            {
                _cursorIcon.SetActive(false);
                _hasTarget = false;
                return;
            }
            
            // Sends pointer enter to the focused button or toggle and pointer exit to all others
            // in the scene, so hover visuals follow keyboard focus; for other targets every button
            // and toggle gets exit.
            if (IsOverButton)
            {
                foreach (var button in Object.FindObjectsOfType<Button>())
                    if (button == target.Target as Button)
                        ExecuteEvents.Execute<IPointerEnterHandler>(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
                    else
                        ExecuteEvents.Execute<IPointerExitHandler>(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerExitHandler);
                
                foreach (var toggle in Object.FindObjectsOfType<Toggle>())
                    if (toggle == target.Target as Toggle)
                        ExecuteEvents.Execute<IPointerEnterHandler>(toggle.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
                    else
                        ExecuteEvents.Execute<IPointerExitHandler>(toggle.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerExitHandler);
            }
            else
            {
                foreach (var button in Object.FindObjectsOfType<Button>())
                    ExecuteEvents.Execute<IPointerExitHandler>(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerExitHandler);
                
                foreach (var toggle in Object.FindObjectsOfType<Toggle>())
                    ExecuteEvents.Execute<IPointerExitHandler>(toggle.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerExitHandler);
            }
            
            this.SetActive(target != null);

            if (target == null)
                return;

            // Text wrapping applies only to plain buttons and toggles, and the frame is searched
            // only when a text was found.
            _targetText = FindCursorText(target);
            _targetFrame = _targetText ? FindTextFrame(target, _targetText) : null;
            var targetCanvas = target.CursorTransform.GetComponentInParent<Canvas>(true);
            _rootCanvas = targetCanvas ? targetCanvas.rootCanvas.transform : null;

            // Keeping the world position means localPosition and localScale now express the
            // cursor's current placement in the new parent's space.
            RectTransform.SetParent(target.CursorTransform, true);
            _center = RectTransform.localPosition;
            // Inverse of the LateUpdate formula sizeDelta = size / localScale + 2 * padding, so
            // the current visual size is recovered and the ease starts from it without a jump.
            _size = (RectTransform.sizeDelta - new Vector2(_padding * 2, 0)) * RectTransform.localScale.x;

            // Snap only when coming from no target; moving between targets keeps the smooth slide.
            if (!_hasTarget)
                _snapToTarget = true;

            _hasTarget = true;
        }

        private void LateUpdate()
        {
            if (!_hasTarget || !CurrentTarget)
                return;

            // Prefers the text and frame bounds, falling back to the full cursor transform rect
            // when no usable text exists.
            var isUsingText = TryGetTextRect(out var bounds);
            
            if (!isUsingText)
                bounds = CurrentTarget.CursorTransform.rect;

            // Frame-rate independent easing factor; unscaled time keeps the cursor moving while
            // timeScale is zero or reduced.
            var t = 1.0f - Mathf.Exp(-_followSpeed * Time.unscaledDeltaTime);

            if (_snapToTarget)
            {
                t = 1.0f;
                // Snapping ends after one frame unless a text was found but its rect is not usable
                // yet; in that case it keeps snapping until the text rect is used.
                _snapToTarget = _targetText != null && !isUsingText;
            }

            _center = Vector2.Lerp(_center, bounds.center, t);
            _size = Vector2.Lerp(_size, bounds.size, t);
            _padding = Mathf.Lerp(_padding, isUsingText ? _textPadding : 0, t);

            var rootScale = _rootCanvas ? _rootCanvas.lossyScale.x : 1.0f;
            // Parent scale relative to the root canvas, kept at least 0.01 for the divisions
            // below. localScale cancels it so the padding keeps root-canvas size, and sizeDelta
            // multiplies it back so the rect still matches the bounds. Example: relative scale 2
            // gives localScale 0.5 and sizeDelta.x = 2 * width + 2 * padding.
            var inverseScale = Mathf.Max(RectTransform.parent.lossyScale.x / Mathf.Max(rootScale, 0.0001f), HoldRepeatMinInterval);
            
            RectTransform.localPosition = _center;
            RectTransform.localScale = Vector3.one / inverseScale;
            RectTransform.sizeDelta = new Vector2(_size.x * inverseScale + _padding * 2, _size.y * inverseScale);
            // Eases any inherited local rotation back to none.
            RectTransform.localRotation = Quaternion.Slerp(RectTransform.localRotation, Quaternion.identity, t);
        }

        /// <summary>
        /// Builds the target-space box around the text's glyph bounds and, if active, its frame; it
        /// fails when the text is inactive or has zero-size bounds.
        /// </summary>
        private bool TryGetTextRect(out Rect rect)
        {
            rect = default;
            
            if (!_targetText || !_targetText.isActiveAndEnabled)
                return false;

            var bounds = _targetText.textBounds;
            // Zero-size bounds leave nothing to wrap, so LateUpdate falls back to the target rect.
            if (bounds.size.x <= 0 || bounds.size.y <= 0)
                return false;

            var target = CurrentTarget.CursorTransform;
            // Starts inverted so the first corner sets both min and max.
            var min = new Vector2(float.MaxValue, float.MaxValue);
            var max = new Vector2(float.MinValue, float.MinValue);

            // Include the text frame as well, since it may be larger than the text itself.
            Encapsulate(_targetText.transform, new Rect(bounds.min, bounds.size), target, ref min, ref max);
            
            if (_targetFrame && _targetFrame.isActiveAndEnabled)
                Encapsulate(_targetFrame.transform, GetDrawnRect(_targetFrame), target, ref min, ref max);

            rect = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
            return true;
        }

        /// <summary>
        /// Maps the four corners (xMin,yMin), (xMin,yMax), (xMax,yMin), (xMax,yMax) from one
        /// transform's local space through world space into another's and grows the box; using
        /// corners keeps rotated or scaled children correct.
        /// </summary>
        private static void Encapsulate(Transform from, Rect localRect, Transform space, ref Vector2 min, ref Vector2 max)
        {
            for (var i = 0; i < 4; i++)
            {
                var localPoint = new Vector3(i < 2 ? localRect.xMin : localRect.xMax,
                    i % 2 == 0 ? localRect.yMin : localRect.yMax);
                var point = (Vector2)space.InverseTransformPoint(from.TransformPoint(localPoint));
                min = Vector2.Min(min, point);
                max = Vector2.Max(max, point);
            }
        }

        /// <summary>
        /// Returns the part of an image's rect that its sprite covers when preserveAspect shrinks
        /// it; other image types and empty rects return the full rect.
        /// </summary>
        private static Rect GetDrawnRect(Image image)
        {
            var rect = image.rectTransform.rect;
            var usesPreservedAspect = image.preserveAspect && image.sprite &&
                                      image.type is Image.Type.Simple or Image.Type.Filled;
            if (!usesPreservedAspect || rect.width <= 0 || rect.height <= 0)
                return rect;

            var spriteSize = image.sprite.rect.size;
            var spriteAspect = spriteSize.x / spriteSize.y;
            var pivot = image.rectTransform.pivot;

            // A sprite wider than the rect keeps the full width and a reduced height, offset by
            // the pivot share of the spare height. Example: a 200x100 rect with a square sprite
            // takes the else branch, giving width 100 shifted right by 50 at pivot 0.5.
            if (spriteAspect > rect.width / rect.height)
            {
                var drawnHeight = rect.width / spriteAspect;
                rect.y += (rect.height - drawnHeight) * pivot.y;
                rect.height = drawnHeight;
            }
            else
            {
                var drawnWidth = rect.height * spriteAspect;
                rect.x += (rect.width - drawnWidth) * pivot.x;
                rect.width = drawnWidth;
            }

            return rect;
        }

        /// <summary>
        /// Picks the largest-font enabled, non-empty text owned by this target, only for buttons
        /// and toggles without a custom cursor target; on ties the first one found is kept.
        /// </summary>
        private TMP_Text FindCursorText(NavigationTarget target)
        {
            if (target.HasCustomCursorTarget || target.Target is not (Button or Toggle))
                return null;

            TMP_Text result = null;
            target.GetComponentsInChildren(_textsBuffer);
            foreach (var text in _textsBuffer)
                if (text.enabled && !string.IsNullOrEmpty(text.text) && BelongsTo(text, target))
                    if (!result || text.fontSize > result.fontSize)
                        result = text;
            _textsBuffer.Clear();
            return result;
        }

        /// <summary>
        /// Returns the first enabled sprite image, other than the selectable's target graphic,
        /// whose rect contains the text's center, in child search order.
        /// </summary>
        private Image FindTextFrame(NavigationTarget target, TMP_Text text)
        {
            var targetGraphic = (target.Target as Selectable)?.targetGraphic;
            var textRect = text.rectTransform;
            var textCenter = textRect.TransformPoint(textRect.rect.center);
            Image result = null;

            target.GetComponentsInChildren(_imagesBuffer);
            foreach (var image in _imagesBuffer)
            {
                if (image == targetGraphic || !image.enabled || !image.sprite || !BelongsTo(image, target))
                    continue;

                var imageRect = image.rectTransform;
                if (!imageRect.rect.Contains(imageRect.InverseTransformPoint(textCenter)))
                    continue;

                result = image;
                break;
            }
            _imagesBuffer.Clear();
            return result;
        }

        /// <summary>
        /// Excludes anything inside the cursor itself, which now sits under the target, and
        /// anything whose nearest NavigationTarget is a nested one.
        /// </summary>
        private bool BelongsTo(Component component, NavigationTarget target)
        {
            return !component.transform.IsChildOf(transform) &&
                   component.GetComponentInParent<NavigationTarget>() == target;
        }

        public void SelectTarget()
        {
            // Clicks at the target's own Transform, not at a custom cursor transform, and does
            // nothing during edit mode.
            if (CurrentTarget != null && !IsOverSwitchableUI)
            {
                CurrentTarget.Transform.SimulateClickAtPosition();
                return;
            }
        }

        public void UpdateInput()
        {
            // Skips input while key mapping is active or has just ended, so the mapped key press
            // does nothing here.
            if (_gameInputMapper.IsMappingOrJustStopped)
                return;

            var isGainFocus = _input.GetKeyDown(GameKey.Continue) || _input.GetKeyDown(GameKey.Ok);
            var isLostFocus = _input.GetKeyDown(GameKey.Back);

            // For sliders and dropdowns, Continue or Ok enters edit mode, and Continue, Ok or Back
            // leaves it; input is then suppressed for the frame and handling stops.
            if (IsSwitchableTarget)
            {
                if (_isEditMode)
                {
                    if (isGainFocus || isLostFocus)
                    {
                        SetEditMode(false);
                        _input.SuppressOneFrame();
                        return;
                    }
                }
                else
                {
                    if (isGainFocus)
                    {
                        SetEditMode(true);
                        _input.SuppressOneFrame();
                        return;
                    }
                }
            }
            else if (isGainFocus)
                SelectTarget();

            // Value changes happen only in edit mode.
            if (!IsOverSwitchableUI)
                return;

            // Left wins when both keys are down; step comes from a fresh press, continuousStep
            // from a held key.
            var step = _input.GetKeyDown(GameKey.Left) ? -1 :
                _input.GetKeyDown(GameKey.Right) ? 1 : 0;
            var continuousStep = _input.GetKey(GameKey.Left) ? -1 :
                _input.GetKey(GameKey.Right) ? 1 : 0;
            var delta = 0;
            var continuous = false;

            // A fresh press moves one step and restarts the hold timing; only sliders repeat while
            // held.
            if (step != 0)
            {
                delta = step;
                _holdStartTime = Time.unscaledTime;
                _nextHoldRepeatTime = Time.unscaledTime + HoldRepeatDelay;
            }
            else if (continuousStep != 0 && CurrentTarget.Target is Slider && Time.unscaledTime >= _nextHoldRepeatTime)
            {
                delta = continuousStep;
                continuous = true;

                // The ramp begins once the initial delay has passed. Example: 1.4 s after the
                // press, progress is (1.4 - 0.4) / 2 = 0.5, so the next repeat comes 0.055 s
                // later.
                var rampProgress = Mathf.Clamp01((Time.unscaledTime - (_holdStartTime + HoldRepeatDelay)) / HoldRepeatRampTime);
                var interval = Mathf.Lerp(HoldRepeatStartInterval, HoldRepeatMinInterval, rampProgress);
                _nextHoldRepeatTime = Time.unscaledTime + interval;
            }

            if (delta == 0) return;
            
            // The arrow buttons play their click only for discrete presses, not for held repeats.
            if (!continuous)
                (delta > 0 ? _rightArrow : _leftArrow).SimulateClick();

            switch (CurrentTarget.Target)
            {
                case TMP_Dropdown dropdown:
                    // Wraps in both directions. Example: with 3 options, value 0 and delta -1 give
                    // (0 - 1 + 3) % 3 = 2.
                    dropdown.value = (dropdown.value + delta + dropdown.options.Count) % dropdown.options.Count;
                    break;
                case Slider sliderValueType:
                {
                    var hasCustomization = sliderValueType.gameObject.TryGetComponent(out PPRHD_SliderCustomization component);
                    var isCustom = hasCustomization && component.CustomValueStep;
                    var isPresise = hasCustomization && component.Presise;

                    // The step is the customization's ValueStep, else 5 when Presise is set, else
                    // a tenth of the range (5 for a 0 to 50 slider); the result is clamped into
                    // range.
                    var valueNormalized = isCustom
                        ? component.ValueStep
                        : isPresise ? 5f
                        : (sliderValueType.maxValue - sliderValueType.minValue) * 0.1f;

                    sliderValueType.value = Mathf.Clamp(sliderValueType.value + delta * valueNormalized, sliderValueType.minValue, sliderValueType.maxValue);
                    break;
                }
            }
        }

        private void SetEditMode(bool enabled)
        {
            // The early return avoids redoing the visibility toggles when the mode is unchanged.
            if (_isEditMode == enabled)
                return;

            _isEditMode = enabled;

            var active = IsOverSwitchableUI;
            _cursorIcon.SetActive(!active);
            _leftArrow.SetActive(active);
            _rightArrow.SetActive(active);
        }
    }
}
