/*
 * Opens a window with the current character's preview and stats when the proto-popup input is
 * pressed in the main menu or a play state. Construct sets the static Instance, finds both child
 * views and subscribes a per-frame check. AddTo ties that subscription to this component's
 * lifetime.
 */
using Characters;
using Characters.Stats;
using Characters.UI.Widgets;
using Controls;
using Extensions;
using StateMachine;
using StateMachine.States;
using UI.Base;
using UniRx;
using Zenject;

namespace Proto
{
	public class ProtoPopup : BaseWindow<ProtoPopup>
	{
		[Inject]
		private IGameStateMachine _gameStateMachine;

		[Inject]
		private IInput _input;

		private CharacterPreview _characterPreview;

		private CharacterStatsView _statsView;

		public static ProtoPopup Instance { get; private set; }

		protected override void Construct()
		{
			base.Construct();
			Instance = this;
			this.TryGetComponentInChildren<CharacterPreview>(out _characterPreview);
			this.TryGetComponentInChildren<CharacterStatsView>(out _statsView);
			Observable.EveryUpdate().Where((long _) => _input.PressedProtoPopup && !IsOpened).Where(delegate
			{
				GameState value = _gameStateMachine.CurrentState.Value;
				bool result;
				if (!(value is MainMenuState) && !(value is IPlayState))
				{
					result = false;
				}
				else
				{
					result = true;
				}
				return result;
			}).Subscribe(delegate
			{
				Open();
			})
				.AddTo(this);
		}

		public override ProtoPopup Open(params object[] args)
		{
			base.Open(args);
			// Both views are refreshed from Character.Current on every open, after the base window
			// has opened.
			_characterPreview.OnCharacterPreview(Character.Current);
			_statsView.OnCharacterPreview(Character.Current);
			return this;
		}
	}
}
