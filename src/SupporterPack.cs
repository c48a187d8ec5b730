/*
 * Enables the LegSkins feature once the DLC is installed: Initialize checks right away and again
 * each time Steam reports that DLC id being installed. Refresh only turns the feature on, never
 * off.
 */
using System;
using UniRx;
using Zenject;

public class SupporterPack : IInitializable, IDisposable
{
	private const uint DLC_APP_ID =	0;

	private readonly CompositeDisposable _disposable = new();

	[Inject] private ISteam _steam;
	[Inject] private Features.IFeaturesAvailabilityService _featuresAvailabilityService;

	public void Initialize()
	{
		Refresh();
		_steam.DlcInstalled
			.Where(id => id == DLC_APP_ID)
			.Subscribe(_ => Refresh())
			.AddTo(_disposable);
	}

	private void Refresh()
	{
		if (!_steam.IsDlcInstalled(DLC_APP_ID))
		{
			return;
		}

		_featuresAvailabilityService.AffectAvailability(Features.FeatureType.LegSkins, true);
	}

	public void Dispose()
	{
		_disposable.Dispose();
	}
}
