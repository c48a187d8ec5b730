/*
 * Builds the key binding rows for one input source from the mapper's groups by copying template
 * group and row views, and shows a blocker while a key is being remapped. Show refreshes every
 * row.
 */
using System.Collections.Generic;
using Controls;
using Cysharp.Threading.Tasks;
using Extensions;
using TMPro;
using UI;
using UI.Navigation;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Options.UI.Tabs.Controls
{
	public class ControlOptions : OptionsTabContent
	{
		[SerializeField]
		private GameInputSource _inputSource = GameInputSource.KeyboardAndMouse;

		[Inject]
		private IGameInputMapper _mapper;

		[Inject]
		private DiContainer _diContainer;

		[SerializeField]
		private List<GameKeyMapView> _maps;

		[SerializeField]
		private GameObject _mapBlockerPanel;

		[SerializeField]
		private TextMeshProUGUI _mapInfo;

		[SerializeField]
		private Button _resetMapsButton;

		public override void Init()
		{
			base.Init();

			// The first child row and group view act as templates; they are deactivated and copied
			// for each group and key.
			GameKeyMapView prefabView = GetComponentInChildren<GameKeyMapView>(true).Deactivate();
			GameKeyMapGroupView groupPrefab = GetComponentInChildren<GameKeyMapGroupView>(true).Deactivate();

			IEnumerable<GameKeysMapGroup> groups = _mapper.GetMapGroups(_inputSource);
			foreach (GameKeysMapGroup group in groups)
			{
				GameKeyMapGroupView groupView = groupPrefab.Copy().Inject(_diContainer);
				groupView.Init(group.Name);

				foreach (GameKey key in group.Keys)
				{
					// A continue inside the switch moves on to the next key, so these two keys and
					// the six checked below get no row. A group header is still made even if all
					// its keys are skipped.
					switch (key)
					{
						case GameKey.FireGrenade:
						case GameKey.Scissors:
							continue;
					}

					if (key != GameKey.Targets && key != GameKey.Vandalism && key != GameKey.RealityHacker && key != GameKey.Bombs && key != GameKey.PrevPencilMode && key != GameKey.NextPencilMode)
						prefabView.Copy().Inject(_diContainer).AddTo(_maps).Init(_mapper, key, _inputSource);
				}
			}

			_mapper.CurrentMappingKey.Subscribe(HandleMappingKey).AddTo(this);
			_resetMapsButton.transform.SetAsLastSibling();
			var keyboard = _inputSource == GameInputSource.KeyboardAndMouse;
			// Reset gets true only for KeyboardAndMouse; that value is fixed once, at Init.
			_resetMapsButton.SetListener(() =>
			{
				_mapper.Reset(keyboard);
			});
		}

		private async void HandleMappingKey(GameKey key)
		{
			// None means no key is being mapped. The blocker is removed one frame late, so it
			// stays up for the frame in which mapping ended.
			if (key == GameKey.None)
				await UniTask.DelayFrame(1);

			_mapBlockerPanel.SetActive(key != GameKey.None);
		}

		public override void Show()
		{
			base.Show();

			foreach (var map in _maps)
				map.Show();
		}
	}
}
