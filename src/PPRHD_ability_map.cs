/*
 * Map ability that shows the map on start and closes it on stop, each after the base logic runs.
 */
using UniRx;
using UnityEngine;
using Zenject;

public class PPRHD_ability_map : PPRHD_ability_base
{
	public override AbilityType Type => AbilityType.Map;
	[Inject] private IMapManager _mapManager;

	public override void StartAbility()
	{
		base.StartAbility();
		_mapManager.ShowMap();
	}

	public override void StopAbility()
	{
		base.StopAbility();
		_mapManager.CloseMap();
	}
}
