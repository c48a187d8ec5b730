/*
 * Flashes a colored overlay. Show picks the color mapped to a FeedbackColor, falling back to
 * half-transparent white. It then tweens progress from 0 to 1 over the duration in unscaled time
 * and sets alpha to the curve value times intensity. When the tween ends the panel hides. Calling
 * Show again restarts the flash.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class FeedbackPanel
		: BaseBehaviour, IFeedbackPanel
	{
		[SerializeField] private List<ColorValue> _colors;

		/// <summary>
		/// The range limits only the inspector field; a duration passed to Show is not checked.
		/// </summary>
		[SerializeField, Range(0.0001f, 0.2f)]
		private float _defaultDuration = 0.08f;

		[SerializeField]
		private AnimationCurve _alphaCurve =
			AnimationCurve.Linear(0, 1, 1, 1);

		private Tween _tween;

		private CanvasGroup _canvasGroup;
		private Image _image;

		protected override void Construct()
		{
			Cache(out _canvasGroup);
			Cache(out _image);
			HideInConstruct();
		}

		public void Show(
			FeedbackColor color,
			float? duration = null,
			float intensity = 1)
		{
			gameObject.Activate();
			// Takes the first entry mapped to this color.
			_image.color = _colors.Find(c => c.Color == color)?.UnityColor ?? Color.white.WithAlpha(0.5f);
			_tween?.Kill();
			_canvasGroup.DOKill();
			_canvasGroup.alpha = 0;

			var progress = 0f;
			duration ??= _defaultDuration;

			_tween = DOTween.To(() => progress, x => progress = x, 1, duration.Value)
				.SetEase(Ease.Linear)
				.SetUpdate(true)
				.OnUpdate(() =>
				{
					// Example: a curve value of 0.5 with intensity 0.8 gives alpha 0.4.
					_canvasGroup.alpha = _alphaCurve.Evaluate(progress) * intensity;
				})
				.OnComplete(Hide);
		}

		public void Hide()
		{
			_canvasGroup.DOKill();
			_canvasGroup.alpha = 0;

			_tween?.Kill();
			_tween = null;

			gameObject.Deactivate();
		}

		[Serializable]
		public class ColorValue
		{
			public FeedbackColor Color;
			public Color UnityColor;
		}
	}
}
