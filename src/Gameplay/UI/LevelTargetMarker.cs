/*
 * Places an on-screen marker with icon and distance label for one LevelStateTarget, kept inside
 * its container, with a direction arrow when the target falls outside that frame. Setup caches
 * components, takes the player camera and subscribes to availability and visibility, which toggle
 * the object and pick the icon. OnLateUpdate is not a Unity callback, so it runs only when called.
 * It projects the target to screen, mirrors points behind the camera, clamps to the screen and
 * scales the offset from centre back into the container. Hide disposes the subscriptions and
 * deactivates.
 */
using DG.Tweening;
using Extensions;
using Options;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Gameplay.UI
{
    public class LevelTargetMarker : BaseBehaviour
    {
        [Space, SerializeField, Range(0f, 0.1f)]
        private float _hintOffsetK = 0.02f;

        [SerializeField, Range(0f, 1f)]
        private float _invisibleAlpha = 0.3f;

        [SerializeField] private LevelTargetsIcons _icons;

        [SerializeField] private RectTransform _directionMarker;

        /// <summary>
        /// Recomputed on each SourcePositionToScreen call; serialized, so it shows in the
        /// inspector.
        /// </summary>
        [SerializeField] private Vector3 _rawScreenPosition;
        [SerializeField] private Vector3 _clampedScreenPosition;

        public LevelStateTarget Target { get; private set; }

        Camera _camera;
        RectTransform _containerRectTransform;
        RectTransform _rectTransform;
        TextMeshProUGUI _distance;
        CompositeDisposable _disposables;
        Image _icon;
        LevelTargetsIcons.TargetIcon _targetIcon;
        
        public LevelTargetMarker Setup(LevelStateTarget target, PPRHD_player_camera playerCamera, LevelStateTarget.Type? iconType = null)
        {
            // ??= lets repeated Setup calls reuse the components found the first time.
            _containerRectTransform ??= transform.parent.GetComponent<RectTransform>();
            _rectTransform ??= GetComponent<RectTransform>();
            _distance ??= GetComponentInChildren<TextMeshProUGUI>(true);
            _disposables = new CompositeDisposable();
            _camera = playerCamera.Camera;
            Target = target;
            // An explicit iconType overrides the target's own type; Get returns null when no entry
            // matches.
            _targetIcon = _icons.Get(iconType ?? Target.TargetType);
            Target.IsAvailableRx.Subscribe(HandleAvailability).AddTo(_disposables);
            Target.IsVisible.Subscribe(HandleVisibility).AddTo(_disposables);
            return this;
        }

        private void HandleAvailability(bool isAvailable)
        {
            gameObject.SetActive(isAvailable);
        }

        private void HandleVisibility(bool isVisible)
        {
            _icon ??= GetComponentInChildren<Image>(true);
            if (_icon == null)
            {
                return;
            }

            // With no icon entry, or visible but without a visible sprite, the image is hidden,
            // and nothing in this class re-activates it.
            if (_targetIcon == null || isVisible && _targetIcon.Icon == null)
            {
                _icon.Deactivate();
                return;
            }

            if (isVisible)
            {
                _icon.sprite = _targetIcon.Icon;
                _icon.color = Color.white;
            }
            else if (_targetIcon.IconHidden != null)
            {
                _icon.sprite = _targetIcon.IconHidden;
                _icon.color = Color.white;
            }
            else
            {
                // Hidden without a dedicated sprite: the normal sprite dimmed to _invisibleAlpha.
                _icon.sprite = _targetIcon.Icon;
                _icon.color = Color.white.WithAlpha(_invisibleAlpha);
            }
        }

        public LevelTargetMarker Hide()
        {
            _disposables?.Dispose();
            _disposables = null;
            this.Deactivate();
            return this;
        }

        private void OnEnable()
        {
            // Pops to double size and back, 0.2 seconds each way; OnDisable kills the tween and
            // resets the scale so an interrupted pop leaves no enlarged marker.
            transform.DOScale(Vector3.one * 2f, 0.2f).OnComplete(() => { transform.DOScale(Vector3.one, 0.2f); });
        }

        private void OnDisable()
        {
            transform.DOKill();
            transform.localScale = Vector3.one;
        }

        public void OnLateUpdate()
        {
            if (!Target.IsAvailable || Target.IsHidden)
            {
                this.Deactivate();
                return;
            }

            if (!gameObject.activeSelf)
            {
                this.Activate();
            }

            if (_distance != null)
            {
                _distance.text = $"{Target.Distance.Value}م";
            }

            PlaceMarkerAtPosition(Target.Position);
        }

        private void PlaceMarkerAtPosition(Vector3 sourcePosition)
        {
            // Place the marker rect transform
            var screenPosition = SourcePositionToScreen(sourcePosition);
            // The marker sits at the framed position, while the arrow starts at the clamped screen
            // point and is then pulled in towards its anchor.
            Vector2 framedScreen = ScreenPositionToFramed(screenPosition);
            _rectTransform.position = framedScreen;

            // Direction marker
            _directionMarker.position = screenPosition;
            UpdateDirectionMarker();
        }

        private void UpdateDirectionMarker()
        {
            var minDistFromScreenCenter = Screen.height * _hintOffsetK;

            // Read before shortening; scaling keeps the direction, so the angle below is
            // unaffected.
            var directionMarkerPolar = _directionMarker.anchoredPosition;
            var dist = directionMarkerPolar.magnitude;
            if (dist > minDistFromScreenCenter)
            {
                // Shrinks the offset to exactly the minimum radius: an offset of length 300 with a
                // minimum of 21.6 becomes length 21.6, same direction.
                _directionMarker.anchoredPosition /= dist / minDistFromScreenCenter;
            }

            // Z rotation is the offset's angle from +X plus 90 degrees: an offset straight up, (0,
            // 1), gives 180.
            _directionMarker.localEulerAngles =
                Vector3.forward * (Mathf.Rad2Deg * Mathf.Atan2(directionMarkerPolar.y, directionMarkerPolar.x) + 90);
        }

        private Vector3 SourcePositionToScreen(Vector3 sourcePosition)
        {
            Vector3 rawScreen = _camera.WorldToScreenPoint(sourcePosition);
            _rawScreenPosition = rawScreen;
            // Detect if the source is behind us
            if (_rawScreenPosition.z < 0)
            {
                // The source is behind us!
                Vector3 tempvec = _camera.transform.InverseTransformPoint(sourcePosition);
                // Mirroring the camera-local z puts the point in front of the camera, so the
                // projected x lands on the correct side instead of being inverted.
                tempvec.z *= -1; // Flip it to the other side
                sourcePosition = _camera.transform.TransformPoint(tempvec);

                // Recalculate the OnScreen position of the source
                rawScreen = _camera.WorldToScreenPoint(sourcePosition);

                _rawScreenPosition = rawScreen;
                // Zeroing y pins behind-camera targets to the bottom edge.
                _rawScreenPosition.y = 0f; // Don't want to allow for Y clamping
            }

            // Clamp the position the user sees (now it doesn't fly outside of canvas)
            _clampedScreenPosition = new Vector3(Mathf.Clamp(_rawScreenPosition.x, 0f, Screen.width),
                Mathf.Clamp(_rawScreenPosition.y, 0f, Screen.height));

            // z is dropped, so the result lies on the screen plane.
            return _clampedScreenPosition;
        }

        private Vector2 ScreenPositionToFramed(Vector2 screenPosition)
        {
            // Shifted up by the hint offset before framing.
            screenPosition.y += Screen.height * _hintOffsetK;
            var screenCenter = new Vector2(Screen.width / 2f, Screen.height / 2f);
            // Half the container size is the frame's half-extent, measured from the screen centre.
            Vector2 rectSize = _containerRectTransform.rect.size / 2f;

            var relativeScreenPosition = screenPosition - screenCenter;
            float distFromScreenCenterX = Mathf.Abs(relativeScreenPosition.x) / rectSize.x;
            float distFromScreenCenterY = Mathf.Abs(relativeScreenPosition.y) / rectSize.y;

            // Uses the larger ratio when both axes overflow, else the overflowing axis, else 0.
            // Example: half-extents 500 by 300 and offset (1000, 150) give ratios 2 and 0.5, so
            // the offset halves to (500, 75), on the right edge.
            float distFromScreenCenter = distFromScreenCenterX > 1 && distFromScreenCenterY > 1
                ? Mathf.Max(distFromScreenCenterX, distFromScreenCenterY) // diag
                : distFromScreenCenterX > 1
                    ? distFromScreenCenterX
                    : distFromScreenCenterY > 1
                        ? distFromScreenCenterY
                        : 0f;

            // Inside the frame the position is kept and the arrow hidden.
            bool isOutOfBounds = distFromScreenCenter > 1f;
            if (isOutOfBounds)
            {
                relativeScreenPosition /= distFromScreenCenter;
                _directionMarker.Activate();
            }
            else
            {
                _directionMarker.Deactivate();
            }

            screenPosition = relativeScreenPosition + screenCenter;
            return screenPosition;
        }
    }
}
