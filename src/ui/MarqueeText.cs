/*
 * Scrolls text sideways in a viewport when it is wider than the viewport: it pauses, slides left
 * until its end shows, pauses, slides back, and repeats.
 */
using UnityEngine;

namespace UI
{
	/// <summary> Бесконечная бегущая строка: текст едет справа налево и, добежав до конца, возвращается обратно. </summary>
	public class MarqueeText : MonoBehaviour
	{
		[SerializeField] private RectTransform _viewport;
		[SerializeField] private TMPro.TextMeshProUGUI _text;
		[SerializeField] private float _speed = 60f;
		[SerializeField] private float _pause = 1.2f;

		private float _time;
		private float _textWidth;

		public void SetText(string text)
		{
			_text.text = text;
			// Sizes the text to its preferred width and restarts the cycle from the start
			// position.
			_textWidth = _text.preferredWidth;
			_time = 0;
			var rt = _text.rectTransform;
			rt.sizeDelta = new Vector2(_textWidth, rt.sizeDelta.y);
			Place(0);
		}
		
		private void OnEnable()
		{
			_time = 0;
		}

		private void LateUpdate()
		{
			var overflow = _textWidth - _viewport.rect.width;
			if(overflow <= 0)
			{
				Place(0);
				return;
			}
			
			// Unscaled time keeps it moving while the game is paused.
			_time += Time.unscaledDeltaTime;

			var travelDuration = overflow / _speed;
			// Example: overflow 120, speed 60, pause 1.2 give a 2 s slide and a 6.4 s cycle: still
			// until 1.2, sliding until 3.2, held at 120 until 4.4, sliding back until 6.4.
			var phase = _time % (2 * (travelDuration + _pause));

			float offset;
			if(phase < _pause)
				offset = 0;
			else if(phase < _pause + travelDuration)
				offset = (phase - _pause) * _speed;
			else if(phase < 2 * _pause + travelDuration)
				offset = overflow;
			else
				offset = overflow - (phase - 2 * _pause - travelDuration) * _speed;

			Place(offset);
		}

		private void Place(float offset)
		{
			var rt = _text.rectTransform;
			// The offset moves the text left.
			rt.anchoredPosition = new Vector2(-offset, rt.anchoredPosition.y);
		}
	}
}
