/*
 * Base for an options tab page that, when shown, rebuilds its layout and keeps the popup's
 * navigation focus inside the page while the popup is open.
 */
using UI.Navigation;
using UI.Tabs;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Options.UI
{
	public class OptionsTabContent : TabContent<OptionsTabType>
	{
		[Inject]
		protected IGameOptions Options { get; private set; }

		[SerializeField]
		private OptionsTabType _type;
		private OptionsPopup _optionsPopup;

		[SerializeField]
		private CanvasGroup _canvasGroup;

		public sealed override OptionsTabType Type => _type;

		public override void Show()
		{
			base.Show();
			_canvasGroup.alpha = 0;

			// The parent popup is looked up once, including inactive parents.
			if (_optionsPopup == null)
				_optionsPopup = GetComponentInParent<OptionsPopup>(true);

			LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);

			if (!_optionsPopup.IsOpened)
				return;

			var navigation = _optionsPopup.Navigation;
			// Focus left on another tab's control moves to this page's first target; a null target
			// or one already here only refreshes the target list.
			if (IsInOtherContent(navigation.CurrentTarget.Value))
			{
				navigation.FocusFirstTargetIn(transform);
				return;
			}

			navigation.UpdateTargetsList();
		}

		private bool IsInOtherContent(NavigationTarget target)
		{
			if (target == null)
				return false;

			var targetContent = target.GetComponentInParent<OptionsTabContent>(true);
			return targetContent != null && targetContent != this;
		}
	}
}
