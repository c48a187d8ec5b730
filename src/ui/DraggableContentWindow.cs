/*
 * Base window whose content can be panned and zoomed. _zoomBounds is scaled from the Zoom reactive
 * property. Zoom eases each frame toward a clamped target that is set by the zoom keys or the
 * mouse wheel. _dragBounds is placed every LateUpdate at _dragTargetAnchoredPos. Left-button
 * drags, instant Focus and the animated FocusAnimated all work only by changing that target. The
 * focus methods work out the offset that brings a given component under the window's center.
 */
using Controls;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Extensions;
using UI.Base;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
	[ExecuteInEditMode]
	public abstract class DraggableContentWindow<TWindow>
		: BaseWindow<TWindow>, IDragHandler, IPointerClickHandler, IPointerMoveHandler, IPointerDownHandler
		where TWindow : BaseWindow<TWindow>
	{
		/// <summary>
		/// Scales the focus tween: the default 0.2 s becomes 0.6 s.
		/// </summary>
		public const float ANIMATIONS_TIME_SCALE = 3f;

		[SerializeField] protected float _focusDuration = 0.2f;
		[SerializeField] protected RectTransform _zoomBounds;
		[SerializeField] protected RectTransform _dragBounds;
		[SerializeField] protected float _zoomStep = 1f;

		[SerializeField] private float _maxZoom = 1.0f;
		[SerializeField] private float _minZoom = 0.65f;
		private Vector3 _dragBoundsTargetPosition;
		private Tween _focusTween;
		private RectTransform _lastTransform;
		private Vector2 _dragTargetAnchoredPos;
		/// <summary>
		/// The zoom that Zoom.Value is easing toward. Zoom.Value is the scale actually applied.
		/// </summary>
		private float _targetZoom = 1.0f;

		protected ReactiveProperty<float> Zoom { get; } = new(1f);

		/// <summary>
		/// With the defaults, (1.0 − 0.65) × 0.15 = 0.0525 per key press.
		/// </summary>
		private float GamepadZoomStep => (MaxZoom - MinZoom) * .15f;

		protected Vector3 CenterPosition => transform.position;
		protected bool IgnoreInput { get; set; }
		protected bool WasDragging { get; private set; }
		protected float MinZoom => _minZoom;
		protected float MaxZoom => _maxZoom;

		protected override void Construct()
		{
			base.Construct();
			// AddTo ties the subscription to this component's lifetime. PrepareZoomWrapper centers
			// the wrapper so that scaling zooms about its middle.
			Zoom.Subscribe(HandleZoom).AddTo(this);
			PrepareZoomWrapper(_zoomBounds);
		}

		protected async UniTask FocusAnimated(Component component)
		{
			_focusTween?.Kill();

			var rect = component.GetComponent<RectTransform>();
			_lastTransform = rect;
			// Syncs the target with where the content really is, so the correction is added to the
			// current spot rather than to a stale target.
			ResetDragPosition();

			var parentRect = _dragBounds.parent as RectTransform;

			RectTransformUtility.ScreenPointToLocalPointInRectangle(
				parentRect,
				RectTransformUtility.WorldToScreenPoint(null, CenterPosition),
				null,
				out var boundsCenterLocal);

			RectTransformUtility.ScreenPointToLocalPointInRectangle(
				parentRect,
				RectTransformUtility.WorldToScreenPoint(null, rect.position),
				null,
				out var rectCenterLocal);

			// Both points are in the parent's local space, so the difference is how far the
			// content must shift. Example: center at (0,0) and component at (120,-40) give a shift
			// of (-120,40). The null camera fits a screen-space overlay canvas.
			var correction = boundsCenterLocal - rectCenterLocal;
			var targetPos = _dragTargetAnchoredPos + correction;

			// Tweens the target field, not the transform; LateUpdate carries each value onto
			// _dragBounds. SetUpdate(true) lets it run while timeScale is 0.
			_focusTween = DOTween.To(
					() => _dragTargetAnchoredPos,
					x => _dragTargetAnchoredPos = x,
					targetPos,
					_focusDuration * ANIMATIONS_TIME_SCALE)
				.SetEase(Ease.OutCubic)
				.SetUpdate(true);

			await _focusTween.AwaitCompletion();
		}

		protected void Focus(Component component)
		{
			_focusTween?.Kill();

			var rect = component.GetComponent<RectTransform>();
			_lastTransform = rect;
			ResetDragPosition();

			// Targeted component's anchored position based on focus we are currently in
			RectTransformUtility.ScreenPointToLocalPointInRectangle(
				_dragBounds.parent as RectTransform,
				RectTransformUtility.WorldToScreenPoint(null, CenterPosition),
				null,
				out var boundsCenterLocal);

			RectTransformUtility.ScreenPointToLocalPointInRectangle(
				_dragBounds.parent as RectTransform,
				RectTransformUtility.WorldToScreenPoint(null, rect.position),
				null,
				out var rectCenterLocal);

			var correction = boundsCenterLocal - rectCenterLocal;
			// Unlike FocusAnimated, the position is applied at once.
			_dragTargetAnchoredPos += correction;

			MoveDragBoundsToPosition(_dragTargetAnchoredPos);
		}

		protected void ResetDragPosition()
		{
			_dragTargetAnchoredPos = _dragBounds.anchoredPosition;
		}

		/// <summary>
		/// This Vector2 overload sets the anchored position. The Vector3 overload further down
		/// moves the world position.
		/// </summary>
		protected void MoveDragBoundsToPosition(Vector2 anchoredPos)
		{
			_dragBounds.anchoredPosition = anchoredPos;
		}

		protected override void OnUpdate()
		{
			if (IgnoreInput)
			{
				return;
			}

			UpdateZoomInput();
		}

		private void UpdateZoomInput()
		{
			if (GameInput.GetKeyDown(GameKey.ZoomIn))
			{
				SetTargetZoom(_targetZoom + GamepadZoomStep);
				return;
			}

			if (GameInput.GetKeyDown(GameKey.ZoomOut))
			{
				SetTargetZoom(_targetZoom - GamepadZoomStep);
				return;
			}

			var scroll = UnityEngine.Input.GetAxis("Mouse ScrollWheel");

			if (scroll.EqualsTo(0f))
			{
				return;
			}

			// The wheel step is scaled by frame time, so one notch at 60 fps with _zoomStep 1 adds
			// about 0.0167. It adds to the current Zoom.Value, whereas the keys add to
			// _targetZoom.
			var direction = scroll > 0f ? _zoomStep : -_zoomStep;
			var speed = Time.unscaledDeltaTime;
			var zoom = direction * speed;

			SetTargetZoom(Zoom.Value + zoom);
		}

		/// <summary>
		/// All input-driven zoom is clamped to MinZoom..MaxZoom. SetZoom bypasses this clamp.
		/// </summary>
		private void SetTargetZoom(float value)
		{
			_targetZoom = Mathf.Clamp(value, MinZoom, MaxZoom);
		}

		protected virtual void LateUpdate()
		{
			// Although the class runs in edit mode, zoom easing and panning only happen in play
			// mode.
			if (!Application.isPlaying)
			{
				return;
			}

			if (!Zoom.Value.EqualsTo(_targetZoom))
			{
				// Moves a fraction dt × 10 of the remaining gap each frame, about a sixth at 60
				// fps, so the approach slows as it nears the target.
				Zoom.Value = Mathf.Lerp(Zoom.Value, _targetZoom, Time.unscaledDeltaTime * 10f);
			}
			
			// Written every frame, so any direct change to _dragBounds is overwritten unless
			// ResetDragPosition copies it into the target first.
			MoveDragBoundsToPosition(_dragTargetAnchoredPos);
		}

		protected virtual void HandleZoom(float zoom)
		{
			var scale = zoom * Vector3.one;
			_zoomBounds.localScale = scale;
		}

		protected void MoveDragBoundsToPosition(Vector3 position)
		{
			var delta = position - _dragBounds.position;
			_dragBounds.position += delta;
		}

		protected bool IgnoreEvent(PointerEventData eventData)
			=> eventData.button != PointerEventData.InputButton.Left || IgnoreInput;

		/// <summary>
		/// Uses a fixed 0.65 rather than _minZoom, and the value is not clamped.
		/// </summary>
		protected void RestoreZoom() => SetZoom(0.65f);

		protected void SetZoom(float zoom)
		{
			_targetZoom = zoom;
			Zoom.Value = zoom;
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (IgnoreEvent(eventData))
			{
				return;
			}

			var canvas = _dragBounds.GetComponentInParent<Canvas>();

			// Only a root canvas's scale factor is used. Under a nested canvas the factor is taken
			// as 1.
			var scaleFactor = canvas && canvas.isRootCanvas
				? canvas.scaleFactor
				: 1f;

			var zoom = Mathf.Max(Zoom.Value, 0.0001f);

			// Turns screen pixels into content units. Example: delta (30,0), scale factor 1.5 and
			// zoom 0.5 give (30 / 0.75, 0) = (40,0). The Max above keeps a zoom of 0 from dividing
			// by zero.
			var deltaCorrected = eventData.delta / (scaleFactor * zoom);

			_dragTargetAnchoredPos += deltaCorrected;
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
		}

		public virtual void OnPointerMove(PointerEventData eventData)
		{
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
		}

		protected virtual void OnDisable()
		{
			// Clears the flag so the window accepts input again the next time it is enabled.
			IgnoreInput = false;
		}

		private void PrepareZoomWrapper(RectTransform zoomWrapper)
		{
			var layout = zoomWrapper.GetComponent<LayoutElement>();

			if (layout == null)
			{
				layout = zoomWrapper.gameObject.AddComponent<LayoutElement>();
			}

			// Stops parent layout groups from moving or resizing the wrapper, which would fight
			// the zoom and the drag.
			layout.ignoreLayout = true;

			zoomWrapper.anchorMin = new Vector2(0.5f, 0.5f);
			zoomWrapper.anchorMax = new Vector2(0.5f, 0.5f);
			zoomWrapper.pivot = new Vector2(0.5f, 0.5f);
		}
	}
}
