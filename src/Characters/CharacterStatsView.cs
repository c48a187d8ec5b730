/*
 * Builds the stats panel for the previewed character. On each preview it clears the previous rows
 * and subscriptions, then clones a hidden group template once per stat group and a hidden stat
 * template once per stat in that group. Every clone is recorded in _items and every subscription
 * in _disposables, so Reset can destroy and unsubscribe them together. Reset also runs when the
 * object is disabled. The upgrade resource amount stays live through a subscription and is shown
 * rounded to a whole number.
 */
using System.Collections.Generic;
using System.Linq;
using Characters.UI.Widgets;
using Extensions;
using Inventory;
using Proto;
using TMPro;
using UniRx;
using UnityEngine;

namespace Characters
{
	public class CharacterStatsView : CharacterPopupWidget
	{
		[Zenject.Inject] private ProtoConfig _protoConfig;

		[SerializeField] private List<MonoBehaviour> _items = new List<MonoBehaviour>();
		[SerializeField] private TextMeshProUGUI _currentUpgradeResource;

		private CompositeDisposable _disposables = new CompositeDisposable();

		private Stats.StatView _statViewPrefab;
		private Stats.StatGroupView _groupViewPrefab;
		private IGameResource _upgradeResource;

		protected override void Construct()
		{
			base.Construct();
			
			// The templates are searched among inactive children too and then deactivated, so only
			// their copies ever show in the panel.
			_statViewPrefab = GetComponentInChildren<Stats.StatView>(true).Deactivate();
			_groupViewPrefab = GetComponentInChildren<Stats.StatGroupView>(true).Deactivate();
		}

		public override void OnCharacterPreview(Character character)
		{
			// Reset runs before the null check, so previewing no character still empties the
			// panel.
			Reset();
			if (character == null)
				return;

			_upgradeResource = character.Inventory.Get(_protoConfig.UpgradeStatResource);
			_upgradeResource.AmountRx.Subscribe(HandleCurrentUpgradeStatResource).AddTo(_disposables);
			ShowStats(character);
		}

		private void ShowStats(Character character)
		{
			foreach (var group in EnumTools.GetValues<Stats.StatGroup>())
			{
				// A group with no matching stats still gets a header, because the group view is
				// copied regardless of the filtered count.
				var groupStats = character.Stats.Where(s => s.Config.Group == group).ToList();
				_groupViewPrefab
					.Copy()
					.Setup(group, groupStats, _disposables)
					.AddTo(_items);

				groupStats
					.Select(s =>
					{
						return _statViewPrefab
							.Copy()
							.Setup(s, _upgradeResource, _disposables);
					})
					.AddTo(_items);
			}
		}

		private void HandleCurrentUpgradeStatResource(float value)
		{
			// Mathf.RoundToInt rounds halves to even, so 7.6 shows "8" and 2.5 shows "2".
			_currentUpgradeResource.text = Mathf.RoundToInt(value).ToString();
		}

		private void OnDisable()
		{
			Reset();
		}

		private void Reset()
		{
			_disposables?.Dispose();
			_disposables = new CompositeDisposable();
			
			foreach (var item in _items)
			{
				Destroy(item.gameObject);
			}

			_items.Clear();
		}
	}
}
