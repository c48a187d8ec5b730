/*
 * Full-screen fader built on a CanvasGroup that holds at most one pending completion callback.
 * Starting any fade first runs the callback of a fade that was cut short, so callers are not left
 * waiting. FadeInOut fades in, runs the middle callback, then fades out and hides the panel.
 */
using System;
using DG.Tweening;
using Extensions;
using UnityEngine;

namespace UI
{
	public class FadePanelWholeGame : BaseBehaviour, IFadePanelWholeGame
	{
		private CanvasGroup _canvasGroup;
		private Action _pendingCallback;

		protected override void Construct()
		{
			Cache(out _canvasGroup);
			HideInConstruct();
		}

		public void FadeIn(float duration = 0.5f, Action callback = null) =>
			Fade(duration, callback, 0, 1);

		public void FadeOut(float duration = 0.5f, Action callback = null) =>
			Fade(duration, () =>
			{
				gameObject.SetActive(false);
				callback?.Invoke();
			}, 1, 0);

		public void FadeInOut(
			Action callbackMid = null,
			Action callbackEnd = null,
			float durationIn = 0.5f,
			float durationOut = 0.5f) =>
			FadeIn(durationIn, () =>
			{
				// The finally makes the fade-out run even if the middle callback throws; the
				// exception still propagates.
				try
				{
					callbackMid?.Invoke();
				}
				finally
				{
					FadeOut(durationOut, callbackEnd);
				}
			});

		/// <summary>
		/// Drops the pending callback without running it.
		/// </summary>
		public void Close()
		{
			_pendingCallback = null;
			_canvasGroup.DOKill();
			gameObject.Deactivate();
		}

		private void Fade(float duration, Action callback, float startValue, float endValue)
		{
			FlushPendingCallbacks();
			gameObject.Activate();
			// Clicks are blocked only while fading toward visible.
			_canvasGroup.blocksRaycasts = endValue > 0;
			_canvasGroup.alpha = startValue;
			_canvasGroup.DOKill();
			// DOKill above cancels the old tween without completing it, which is why any waiting
			// callback was flushed first.
			_pendingCallback = callback;

			_canvasGroup
				.DOFade(endValue, duration)
				.SetEase(Ease.Linear)
				.SetUpdate(true)
				.OnComplete(() =>
				{
					_pendingCallback = null;

					// Fading to 0 closes the panel.
					if (endValue.EqualsTo(0))
					{
						Close();
					}

					callback?.Invoke();
				});
		}

		private void FlushPendingCallbacks()
		{
			// Loops because a flushed callback may start a fade that leaves a new pending
			// callback, which then runs too. Exceptions are logged so they cannot stop the new
			// fade from starting.
			while (_pendingCallback != null)
			{
				var callback = _pendingCallback;
				_pendingCallback = null;
				_canvasGroup.DOKill();

				try
				{
					callback();
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
				}
			}
		}
	}
}
