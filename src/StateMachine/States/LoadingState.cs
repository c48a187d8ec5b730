/*
 * Starts the loading flow and loads the scene resolved from a LoadingInfo. On construction it
 * enters itself with a mode chosen from the active scene; each entry stops audio, shows the
 * loading screen, applies mode-specific progress resets and loads the scene, possibly after shader
 * prewarming. When the scene reports in, OnMainMenuLoaded or OnLevelLoaded hands over to the menu
 * or to LevelInitializationState with the stored LoadingInfo.
 */
using System;
using Cysharp.Threading.Tasks;
using Extensions;
using Localization;
using Options;
using Progress;
using Scenes;
using ShaderPrewarm;
using Survival;
using UI;
using UniRx;
using Zenject;
using Object = UnityEngine.Object;

namespace StateMachine.States
{
	public class LoadingState : GameState, INonGameplayState
	{
		[Inject] private IGameOptions _options;
		[Inject] private ISceneManager _sceneManager;
		[Inject] private IGameProgress _gameProgress;
		[Inject] private IGameProfile _gameProfile;
		[Inject] private ILevelsConfig _levelsConfig;
		[Inject] private ILocalizationTagHandler[] _tagHandlers;
		[Inject] private IGameMusic _gameMusic;
		[Inject] private IGameSounds _gameSounds;
		[Inject] private IShadersPrewarmService _shadersPrewarmService;
		[Inject] private ILoadingScreen _loadingScreen;
		[Inject] private DiContainer _diContainer;
		private LoadingInfo _currentLoadingInfo;

		protected override void Construct()
		{
			base.Construct();
			LocalizationService.Initialize(_options, _tagHandlers);
			
			// A shared camera position for another scene starts a SharedGameState load of that
			// scene; otherwise the active scene is reloaded, as Restart when it is a gameplay
			// scene.
			if (SharedCameraPosition.TryGetSharedPosition(out SharedCameraPosition cameraPosition, false) &&
			    cameraPosition.Level != _sceneManager.ActiveScene)
			{
				RunState<LoadingState>(new LoadingInfo(LoadMode.SharedGameState, cameraPosition.Level));
			}
			else
			{
				LoadMode mode = _sceneManager.ActiveSceneIsGameplay ? LoadMode.Restart : LoadMode.FirstScene;
				RunState<LoadingState>(new LoadingInfo(mode, _sceneManager.ActiveScene));
			}
		}

		public override void OnEnter(params object[] args)
		{
			_gameMusic.Stop();
			_gameSounds.StopAll();

			if (args.Length == 0 || args[0] is not LoadingInfo loadingInfo)
			{
				return;
			}

			Load(loadingInfo);
		}

		private void Load(LoadingInfo loadingInfo) =>
			LoadSceneAsync(loadingInfo).Forget();

		private async UniTask LoadSceneAsync(LoadingInfo loadingInfo)
		{
			_currentLoadingInfo = loadingInfo;
			string sceneToLoad = GetSceneName(loadingInfo);

			_loadingScreen.TryInject(_diContainer);
			_loadingScreen.Open(sceneToLoad.IsNullOrEmpty() ? _sceneManager.ActiveScene : sceneToLoad);
			// Waits for the first true value from the loading screen before touching progress or
			// scenes.
			await _loadingScreen.IsFinishedBeautifulStuff.Where(finished => finished).First().ToUniTask();

			switch (loadingInfo.Mode)
			{
				case LoadMode.NewGame:
					_gameProgress.Reset();
					break;
				case LoadMode.Restart:
					_gameProfile.ResetGlobalLevelStats(sceneToLoad);
					break;
			}
			
			// Modes that resolve to no scene, such as FirstScene, LevelDemo or SharedGameState,
			// stop here after the loading screen and resets.
			if (sceneToLoad.IsNullOrEmpty())
			{
				return;
			}
			
			if (_shadersPrewarmService.IsPrewarmNeeded(sceneToLoad))
			{
				// The scene load runs inside the prewarm callback and is not awaited;
				// OnLevelLoaded ignores calls while prewarming runs.
				_shadersPrewarmService.PrewarmShadersOnLevel(sceneToLoad, false, () =>
				{
					_gameSounds.StopAll();
					_sceneManager.LoadScene(sceneToLoad);
				});
				return;
			}

			await _sceneManager.LoadScene(sceneToLoad);
		}

		private string GetSceneName(LoadingInfo info)
		{
			if (info.Mode != LoadMode.LevelDemo && LevelInitializationState.IsLoadingSave(info.Mode))
			{
				SavedGame savedGame = _gameProfile.GetSave(info);
				// Continue goes to the level the save points to next, the other save modes to the
				// level the save was made in.
				return info.Mode == LoadMode.Continue ? savedGame.LevelToLoad : savedGame.CurrentLevel;
			}

			return info.Mode switch
			{
				LoadMode.NewGame => _levelsConfig.FirstLevel,
				LoadMode.Restart => _gameProgress.CurrentLevel,
				LoadMode.ByName => info.StringInfo,
				LoadMode.ByNum => _levelsConfig.GetLevelName(info.IntInfo),
				LoadMode.NonLevel => info.StringInfo,
				LoadMode.LevelDemo => string.Empty,
				LoadMode.Survival when info.Info is SurvivalModeLoadingInfo survivalInfo => survivalInfo.Level,
				_ => string.Empty
			};
		}

		public override void OnExit()
		{
			_currentLoadingInfo = null;
		}

		public void OnMainMenuLoaded()
		{
			RunState<MainMenuState>();
		}

		public void OnLevelLoaded()
		{
			if (IShadersPrewarmService.IsRunning)
			{
				return;
			}

			// A shared-state load is redone as LevelDemo with the same payload, so a later
			// OnLevelLoaded for it proceeds to initialization.
			if (_currentLoadingInfo.Mode == LoadMode.SharedGameState)
			{
				_currentLoadingInfo = new LoadingInfo(LoadMode.LevelDemo, _currentLoadingInfo.Info);
				_sceneManager.LoadScene(_currentLoadingInfo.StringInfo);
			}
			else
			{
				RunState<LevelInitializationState>(_currentLoadingInfo);
			}
		}
	}
}
