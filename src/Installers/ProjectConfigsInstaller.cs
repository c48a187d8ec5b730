/*
 * A ScriptableObject installer that binds the project's serialized configs, lists and containers
 * into the container. List fields go through the per-element overloads. After binding, it hands
 * the localization container to the static LocalizationService.
 */
using System.Collections.Generic;
using Abilities;
using Characters;
using Configs;
using Features;
using Inventory;
using Installers.Base;
using Localization;
using Options;
using Progress;
using Proto;
using Saves;
using ShaderPrewarm;
using Survival;
using UnityEngine;

namespace Installers
{
	[CreateAssetMenu(fileName = "ProjectConfigsInstaller", menuName = "DALDELOR/Installers/ProjectConfigsInstaller")]
	public class ProjectConfigsInstaller : BaseScriptableInstaller
	{
		[SerializeField] LevelsConfig _levelsConfig;
		[SerializeField] PPRHD_GameData _gameData;

		[SerializeField] List<StatConfig> _statConfigs;
		[SerializeField] List<ResourceConfig> _resourceConfigs;
		[SerializeField] List<RewardConfig> _rewardConfigs;
		[SerializeField] List<ShopItemConfig> _shopItemConfigs;
		[SerializeField] List<Difficulty> _difficultyConfigs;

		[SerializeField] List<PPRHD_WPN_Base> _weapons;
		[SerializeField] List<PPRHD_ability_base> _abilities;
		[SerializeField] List<PPRHD_Pencil_Drawing> _pencilModes;

		[SerializeField] ToBeSavedContainer _toBeSavedContainer;
		[SerializeField] LocalizationContainer _localizationContainer;
		[SerializeField] GameSoundsContainer _gameSounds;

		[SerializeField] FeatureAvailabilityConfig _featureAvailabilityConfig;
		[SerializeField] CharactersConfigs _charactersConfigs;
		[SerializeField] LegSkinsConfig _legSkinsConfig;
		[SerializeField] PrewarmConfig _prewarmConfig;
		[SerializeField] DevOptions _devOptions;
		[SerializeField] ProtoConfig _protoConfig;

		[SerializeField] SurvivalModeConfig _survivalModeConfig;

		[SerializeField] PPRHD_VisualEffectsData _visualEffectsData;

		[Space]
		[SerializeField]
		private bool _reloadOnEachRun = false;
		private static ProjectConfigsInstaller
			_instance;

		public List<StatConfig> StatConfigs => _statConfigs;

		public override void InstallBindings()
		{
			Bind(_levelsConfig);
			Bind(_gameData);

			// Each list binds its elements one by one with asSingle false.
			Bind(_statConfigs);
			Bind(_resourceConfigs);
			Bind(_rewardConfigs);
			Bind(_shopItemConfigs);
			Bind(_difficultyConfigs);

			Bind(_weapons);
			Bind(_abilities);
			Bind(_pencilModes);

			Bind(_devOptions);

			Bind(_toBeSavedContainer);

			Bind(_localizationContainer);

			Bind(_gameSounds);

			Bind(_featureAvailabilityConfig);
			Bind(_charactersConfigs);
			
			// The leg skins config is the only field skipped when empty; a missing reference in
			// any other field is passed on as null.
			if (_legSkinsConfig != null)
			{
				Bind(_legSkinsConfig);
			}
			
			Bind(_prewarmConfig);
			Bind(_protoConfig);

			Bind(_survivalModeConfig);
			// Reading Progress throws if _survivalModeConfig is not assigned.
			Bind(_survivalModeConfig.Progress);

			Bind(_visualEffectsData);

			// The localization container is also set on the static service for code that reads it
			// outside injection.
			LocalizationService.SetLocalizationContainer(_localizationContainer);
		}

		public static void Reload()
		{
		}
	}
}
