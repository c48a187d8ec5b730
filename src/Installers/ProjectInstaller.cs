/*
 * The project-wide installer that registers core services, platform services and UI. It then binds
 * the game state machine and instantiates the game-states prefab. The serialized profile name goes
 * into the CoreGameSetup instance before that instance is bound.
 */
using StateMachine;
using UnityEngine;
using UnityEngine.Serialization;
using Installers.Base;
using Localization;
using Progress;
using Storage;
using Scenes;
using Inventory;
using Options;
using Zenject;
using UI;
using Controls;
using Characters;
using Features;
using Controls.UI;
using Difficulties;
using Lore;
using Extensions;
using ShaderPrewarm;
using Core;

namespace Installers
{
	public class ProjectInstaller : BaseMonoInstaller
	{
		[SerializeField] private string currentProfile = "default";

		[SerializeField] GameObject _gameStates;
		[SerializeField] LoadingScreen _loadingScreen;
		[FormerlySerializedAs("_fadePanel")]
		[SerializeField] FadePanelWholeGame fadePanelWholeGame;
		[SerializeField] FeedbackPanel _feedbackPanel;
		[SerializeField] UINotification _uiNotification;
		[SerializeField] GameKeyView gameKeyViewPrefab;

		public override void InstallBindings()
		{
			Bind<LogService>();
			// The profile name comes from the serialized field, so each installer asset can pick
			// its own profile.
			CoreGameSetup coreGameSetup = new CoreGameSetup()
				.SetProfileName(currentProfile);
			Bind(coreGameSetup);

			Bind<AutosplitDataUpdater>();
			Bind<AutosplitDataViewer>();

			Bind<ShadersPrewarmService>();

			Bind<GameOptions>();
			Bind<GameProfilesService>();
			Bind<JsonSerializer>();
			Bind<StorageService>();

			Bind<SceneManager>();

			Bind<PlayerInventory>();
			Bind<GameProgress>();

			Bind<GameSessionFlags>();
			Bind<ScreenshotMaker>();
			Bind<GameGlobal>();

			Bind<FeaturesAvailabilityService>();
			Bind<GameInputMapper>();
			Bind<GameInput>();
			Bind<GameSounds>();
			Bind<GameMusic>();

			Bind<CharactersService>();

			Bind<Steam>();
			Bind<SteamCloud>();
			Bind<SteamAchievementsSync>();
			Bind<SupporterPack>();

			Bind<GameUI>();

			Bind<GlyphProvider>();
			Bind<DifficultiesService>();

			Bind<LoreService>();

			BindLocalizationTagsHandlers();

			BindTests();

			BindWrappers();

			BindUI();

			InitGameStates();
		}
		
		private void BindLocalizationTagsHandlers()
		{
			Bind<SomeLocalizationTagsHandlers>();
		}

		private void BindTests()
		{
		}

		private void BindWrappers()
		{
			Bind<GameProfileWrapper>();
		}

		private void InitGameStates()
		{
			Bind<GameStateMachine>();
			// The state machine is bound before the prefab is instantiated, so the injection that
			// runs on instantiation can supply it to the prefab's components.
			InstantiateAndBind(_gameStates);
		}

		private void BindUI()
		{
			BindPrefab(fadePanelWholeGame);
			BindPrefab(_feedbackPanel);
			BindPrefab(_uiNotification);

			// A copy is made only when no loading screen exists yet. The binding reads
			// LoadingScreen.Instance afterwards, so it relies on that static being set by then.
			if (LoadingScreen.Instance == null)
			{
				_loadingScreen.Copy(null, true);
			}

			Bind<ILoadingScreen>(LoadingScreen.Instance);
			
			// Binds the prefab reference itself as an instance, not a spawned copy.
			Bind(gameKeyViewPrefab);
		}
	}
}
