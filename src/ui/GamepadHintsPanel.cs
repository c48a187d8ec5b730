/*
 * Builds one hint line from pairs of game key and localization key, each written as the key's
 * glyph from the input followed by the localized label, and passes it to the glyph helper.
 */
using System.Text;
using Controls;
using Controls.UI;
using Cysharp.Threading.Tasks;
using Localization;
using TMPro;
using UniRx;
using UnityEngine;
using Zenject;

namespace UI
{
	public class GamepadHintsPanel : BaseBehaviour
	{
		[Inject]
		private IInput _input;

		[SerializeField]
		private TextMeshProUGUI text;

		private GlyphHelper _glyphHelper;

		protected override void Construct()
		{
			base.Construct();
			
			this.Cache(out _glyphHelper);

			// AddTo(this) ends the subscription with this component.
			_input.InputSource.Subscribe(HandleInputSource).AddTo(this);
		}

		private void HandleInputSource(GameInputSource source)
		{
		}		
		
		/// <summary>
		/// Async void, so callers cannot await it; calls made before the object is active complete
		/// later.
		/// </summary>
		public async void ApplyKeys(params (GameKey key, string localizationKey)[] keys)
		{
			// если еще не активировались, значит, инит еще не успел отработать — ждём и даём кадр на перестройку layout
			if (!gameObject.activeInHierarchy)
			{
				await UniTask.WaitWhile(() => !gameObject.activeInHierarchy);
				await UniTask.DelayFrame(1);
			}

			var sb = new StringBuilder();
			foreach (var (key, localizationKey) in keys)
			{
				sb.Append(" ");
				// Only the first element of the glyph result is written.
				sb.Append(_input.GetKeyGlyph(key).Item1);
				sb.Append(" ");
				sb.Append(LocalizationService.Localized(localizationKey));
			}

			_glyphHelper.SetText(sb.ToString());
		}
	}
}
