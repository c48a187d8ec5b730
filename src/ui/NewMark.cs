/*
 * Shows a "new" badge whose visibility comes from a profile flag for _key, shown until marked
 * seen, or from Show calls when the key is empty, and in both cases only while available. Refresh
 * makes every decision: it kills running tweens, then plays a fade and punch followed by a pulse,
 * shows or hides at once, or shrinks the icon and layout width to hide. Clicking the linked button
 * marks the key seen, and the NewMarks.OnSeen stream then refreshes every enabled mark with that
 * key. The badge can also follow the last visible letter of a text each frame.
 */
using DG.Tweening;
using Progress;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI
{
	/// <summary>
	/// Значок "новое" который исчезает навсегда после первого просмотра.
	/// При показе плавно исчезает, затем пружинит, затем легко пульсирует.
	/// </summary>
	public class NewMark : BaseBehaviour
	{
		[Inject] private IGameProfile _gameProfile;

		[SerializeField] private string _key;
		
		/// <summary> Иконка знака </summary>
		[SerializeField] private RectTransform _icon;
		
		/// <summary> клик по кнопке отмечает ключ просмотренным</summary>
		[Tooltip("клик по кнопке отмечает ключ просмотренным")]
		[SerializeField] private Button _seenOnClick;
		
		/// <summary> знак держится за последней буквой текста, для кнопок с текстом по центру </summary>
		[Tooltip("знак держится за последней буквой текста, для кнопок с текстом по центру")]
		[SerializeField] private TMP_Text _followText;

		/// <summary> появляется через фейд и потом пружинит, без него сразу </summary>
		[Tooltip("появляется через фейд и потом пружинит, без него сразу")]
		[SerializeField] private bool _animateShow;

		/// <summary> пока виден мягко пульсирует </summary>
		[Tooltip("пока виден мягко пульсирует")]
		[SerializeField] private bool _pulse;

		/// <summary> от правого края и середины последней буквы </summary>
		[Tooltip("от правого края и середины последней буквы")]
		[SerializeField] private Vector2 _followOffset = new Vector2(3f, 0f);

		[SerializeField] private float _hideDuration = 0.2f;
		[SerializeField] private float _showFadeDuration = 0.15f;
		[SerializeField] private float _showPunch = 0.3f;
		[SerializeField] private float _showPunchDuration = 0.35f;
		[SerializeField] private int _showPunchVibrato = 6;
		[SerializeField] private float _showPunchElasticity = 0.5f;
		[SerializeField] private float _pulseScale = 0.12f;
		[SerializeField] private float _pulsePeriod = 0.8f;

		private LayoutElement _layout;
		private float _layoutWidth;
		private Behaviour[] _iconBehaviours;
		private Graphic[] _iconGraphics;
		private float _alpha = 1f;

		private bool _shownByCode;
		private bool _isAvailable = true;
		private bool _isShown;

		public bool IsShown => _isShown;

		protected override void Construct()
		{
			base.Construct();
			if (_seenOnClick != null)
				_seenOnClick.onClick.AddListener(OnClicked);
			Refresh(instant: true);
		}

		private void OnEnable()
		{
			Refresh(instant: true);

			// Keeps marks that share a key in step when any one of them is marked seen.
			NewMarks.OnSeen
				.Where(key => key == _key)
				.Subscribe(_ => Refresh(instant: false))
				.AddTo(ActiveDisposables);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			// Kills the endless pulse and resets scale so the next enable starts at normal size.
			if (_pulse && _icon != null)
			{
				_icon.DOKill();
				_icon.localScale = Vector3.one;
			}
		}

		public void SetAvailable(bool isAvailable)
		{
			_isAvailable = isAvailable;
			// Animates only while active and enabled; otherwise the state is applied at once.
			Refresh(instant: !isActiveAndEnabled);
		}

		public void Show(bool show)
		{
			_shownByCode = show;
			Refresh(instant: !isActiveAndEnabled);
		}

		private void OnClicked()
		{
			// Clicks while the badge is hidden mark nothing.
			if (!_isShown)
				return;
			_gameProfile.MarkNewSeen(_key);
		}

		private void LateUpdate()
		{
			if (!_isShown || _followText == null)
				return;

			if (TryGetLastLetterEdge(out var edge))
				transform.position = _followText.transform.TransformPoint(edge);
		}

		private bool TryGetLastLetterEdge(out Vector3 edge)
		{
			edge = default;
			var info = _followText.textInfo;
			if (info == null)
				return false;

			// Scans from the end to skip trailing invisible characters such as spaces; returns
			// false for text with no visible character.
			for (var i = info.characterCount - 1; i >= 0; i--)
			{
				var charInfo = info.characterInfo[i];
				if (!charInfo.isVisible)
					continue;

				// Example: top-right (50, 10) and bottom-left (40, -6) give midY 2 and, with the
				// default offset (3, 0), an edge at (53, 2).
				var midY = (charInfo.topRight.y + charInfo.bottomLeft.y) * 0.5f;
				edge = new Vector3(charInfo.topRight.x + _followOffset.x, midY + _followOffset.y);
				return true;
			}

			return false;
		}

		private void Refresh(bool instant)
		{
			if (_icon == null)
				return;

			var hasKey = !string.IsNullOrEmpty(_key);
			// Keyed marks wait until the profile is injected.
			if (hasKey && _gameProfile == null)
				return;

			var shouldShow = _isAvailable && (hasKey ? !_gameProfile.IsNewMarkSeen(_key) : _shownByCode);
			// Animated refreshes stop here when nothing changed, so repeated events do not restart
			// animations; instant ones always reapply.
			if (!instant && shouldShow == _isShown)
				return;

			_isShown = shouldShow;

			CacheParts();
			// Kills earlier show, hide or pulse tweens so they do not fight the new state.
			_icon.DOKill();
			if (_layout != null)
				_layout.DOKill();

			if (shouldShow && _animateShow && !instant && isActiveAndEnabled)
			{
				ApplyVisible(true);
				PlayShow();
				return;
			}

			// Handles every show without animation and every hide that is instant or happens while
			// inactive.
			if (shouldShow || instant || !isActiveAndEnabled)
			{
				ApplyVisible(shouldShow);
				if (shouldShow)
					StartPulse();
				return;
			}

			// Animated hide, unaffected by time scale: collapses the layout width and scales the
			// icon to zero, then ApplyVisible(false) restores width and scale while disabling the
			// parts.
			if (_layout != null)
				DOTween.To(() => _layout.preferredWidth, w => _layout.preferredWidth = w, 0f, _hideDuration)
					.SetEase(Ease.InQuad)
					.SetUpdate(true)
					.SetTarget(_layout);

			_icon.DOScale(0f, _hideDuration)
				.SetEase(Ease.InBack)
				.SetUpdate(true)
				.OnComplete(() => ApplyVisible(false));
		}

		private void PlayShow()
		{
			// Starts transparent; the fade sets alpha on each cached graphic's canvas renderer.
			SetAlpha(0f);

			DOTween.Sequence()
				.Append(DOTween.To(() => _alpha, SetAlpha, 1f, _showFadeDuration).SetEase(Ease.OutQuad))
				.Append(_icon.DOPunchScale(Vector3.one * _showPunch, _showPunchDuration, _showPunchVibrato, _showPunchElasticity))
				.SetUpdate(true)
				.SetTarget(_icon)
				.OnComplete(StartPulse);
		}

		private void StartPulse()
		{
			if (!_pulse || !isActiveAndEnabled)
				return;

			_icon.localScale = Vector3.one;
			// Loops forever as a yoyo between 1 and 1 + _pulseScale, half a period each way: 0.8
			// gives 0.4 s up and 0.4 s down.
			_icon.DOScale(1f + _pulseScale, _pulsePeriod * 0.5f)
				.SetEase(Ease.InOutSine)
				.SetLoops(-1, LoopType.Yoyo)
				.SetUpdate(true);
		}

		private void SetAlpha(float alpha)
		{
			_alpha = alpha;
			foreach (var graphic in _iconGraphics)
				graphic.canvasRenderer.SetAlpha(alpha);
		}

		private void ApplyVisible(bool visible)
		{
			// Resets scale, alpha and width so an interrupted tween leaves nothing shrunk or
			// faded.
			_icon.localScale = Vector3.one;
			SetAlpha(1f);
			foreach (var behaviour in _iconBehaviours)
				behaviour.enabled = visible;

			if (_layout != null)
			{
				_layout.preferredWidth = _layoutWidth;
				// A hidden mark is left out of layout and takes no space.
				_layout.ignoreLayout = !visible;
			}
		}

		private void CacheParts()
		{
			// Parts are cached once, inactive children included; the layout width read then is the
			// width later restored.
			if (_iconBehaviours != null)
				return;

			_iconBehaviours = _icon.GetComponentsInChildren<Behaviour>(true);
			_iconGraphics = _icon.GetComponentsInChildren<Graphic>(true);

			if (TryGetComponent(out _layout))
				_layoutWidth = _layout.preferredWidth;
		}
	}
}
