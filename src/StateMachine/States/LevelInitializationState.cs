/*
 * Turns a loaded scene into a playable level. On entry it reads the LoadingInfo, decides whether
 * progress comes from a save and whether the level starts from its beginning, then runs a fixed
 * sequence of steps: survival setup, progress, level, character, key reset, pool prespawn, map
 * texture and level start. Each step publishes its sub-state through the state machine, and a
 * failing step backs up the profile, logs a wrapped error and rethrows, which stops the later
 * steps and the handover to ReadyToPlayState. One second after a successful run it may write a
 * start save and restarts killed sound emitters.
 */
using System;
using System.Linq;
using Characters;
using Controls;
using Cysharp.Threading.Tasks;
using Extensions;
using Inventory;
using Options;
using Progress;
using Saves;
using Scenes;
using Survival;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

namespace StateMachine.States
{
	/// <summary>
	/// Implements IPauseState, so time stays at zero while it is current.
	/// </summary>
	public class LevelInitializationState : GameState, INonGameplayState, IPauseState
	{
		[Inject] private IGameProgress _gameProgress;
		[Inject] private IPlayerInventory _playerInventory;
		[Inject] private ILevelProgress _levelProgress;
		[Inject] private ISceneManager _sceneManager;
		[Inject] private IGameProfile _gameProfile;
		[Inject] private IGameProfilesService _gameProfilesService;
		[Inject] private IGameGlobal _gameGlobal;
		[Inject] private IGameStateMachine _gameStateMachine;
		[Inject] private ILevelInfo _levelInfo;
		[Inject] private ISurvivalMode _survivalMode;
		[Inject] private ILogService _logService;
		[Inject] private IGame _game;
		[Inject] private DevOptions _devOptions;
		[Inject] private PPRHD_player_locomotion_rb _player;
		[Inject] private Pool _pool;
		[Inject] private PPRHD_VisualEffectsData _visualEffectsData;
		[Inject] private PPRHD_GameData _gameData;
		[Inject] private IGameSounds _gameSounds;
		[Inject] private IMapManager _mapManager;
		[Inject] private IInput _input;
		private LoadingInfo _loadingInfo;
		private LoadMode _mode;
		private string _levelName;
		private bool _isSurvivalMode;
		private bool _firstEverLevelStart = true;
		/// <summary>
		/// Starts true and is only reassigned in InitStartFlagAndSaveTag for a save of the same
		/// level, so other loads keep the value left by the previous entry.
		/// </summary>
		private bool _loadLevelFromStart = true;

		/// <summary>
		/// Write-only; forwards to the state machine so the value is observable through
		/// InitializationSubState.
		/// </summary>
		private LevelInitializationSubState SubState
		{
			set => _gameStateMachine.SetInitializationSubState(value);
		}

		public override void OnEnter(params object[] args)
		{
			_player.Deactivate();
			SubState = LevelInitializationSubState.None;

			// Without a LoadingInfo as first argument nothing is loaded and the sub-state jumps
			// straight to Done.
			if (args.Is(0, out _loadingInfo))
			{
				_mode = _loadingInfo.Mode;
				// The level name comes from level progress, not from the LoadingInfo.
				_levelName = _levelProgress.LevelName;
				_levelInfo.NewGameDifficulty = _loadingInfo.NewGameDifficulty;

				if (_survivalMode.IsEnabled)
				{
					// A survival payload supplies the map seed; any other payload builds the map
					// with the default seed.
					_survivalMode.BuildMap(_loadingInfo.Info is SurvivalModeLoadingInfo survivalInfo
						? survivalInfo.MapSeed
						: default);
				}

				foreach (MELDEVO_Trigger trigger in Object.FindObjectsOfType<MELDEVO_Trigger>().ToList())
				{
					_levelInfo.AddTrigger(trigger);
				}

				// Must run before InitLevel, whose steps read _loadLevelFromStart.
				InitStartFlagAndSaveTag();
				InitLevel();
			}
			else
			{
				SubState = LevelInitializationSubState.Done;
			}

			// Reached after a successful InitLevel or with no LoadingInfo; an exception from a
			// step leaves this state current.
			RunState<ReadyToPlayState>();
		}

		private void InitStartFlagAndSaveTag()
		{
			_isSurvivalMode = _survivalMode.IsEnabled;
			_firstEverLevelStart = _gameProfile.Flags.IsLevelStarted(_levelName) == false;

			if (IsLoadingSave())
			{
				// A restart reloads the last LevelStart save instead of the save named by the
				// LoadingInfo.
				SavedGame saveToLoad = _mode == LoadMode.Restart
					? _gameProfile.GetLastSave(SaveType.LevelStart)
					: _gameProfile.GetSave(_loadingInfo);

				// Only a save taken inside the level being loaded can resume mid-level; otherwise
				// the tag falls back to start.
				if (saveToLoad is not null && saveToLoad.CurrentLevel == saveToLoad.LevelToLoad)
				{
					_loadLevelFromStart = saveToLoad.SaveTag == "start";

					if (_loadLevelFromStart == false)
					{
						_gameGlobal.LastLoadedSaveTag = saveToLoad.SaveTag;
					}
					else
					{
						_gameGlobal.LastLoadedSaveTag = "start";
					}
				}
				else
				{
					_gameGlobal.LastLoadedSaveTag = "start";
				}
			}
			else
			{
				_gameGlobal.LastLoadedSaveTag = "start";
			}
		}

		private void InitLevel()
		{
			Exception exception = null;

			// Publishes the step first so observers see the failing sub-state, then wraps the
			// error with that step for the backup and the log; throw rethrows the original
			// exception, not the wrapper.
			void Initialize(LevelInitializationSubState subState, Action callback)
			{
				try
				{
					SubState = subState;
					callback();
				}
				catch (Exception e)
				{
					e = new Exception($"Initialization error while {subState}", e);

					if (exception is null)
					{
						exception = e;
						_gameProfilesService.BackupProfile(_gameProfile, exception);
						_logService.Log(e);
					}

					throw;
				}
			}

			if (_isSurvivalMode)
			{
				Initialize(LevelInitializationSubState.SettingCharacter, () =>
				{
					if (_loadingInfo.Info is SurvivalModeLoadingInfo survivalInfo)
					{
						_survivalMode.CurrentDifficulty = survivalInfo.Difficulty;
						_survivalMode.Type = survivalInfo.Type;
						_survivalMode.SetCharacter(survivalInfo.Character);
					}
					else
					{
						_survivalMode.SetCharacter(null);
					}
				});
			}

			// Progress is loaded before TryLoadLevel, which queries it for the saved level.
			Initialize(LevelInitializationSubState.TryingToLoadProgress, TryLoadProgress);
			Initialize(LevelInitializationSubState.TryingToLoadLevel, TryLoadLevel);
			Initialize(LevelInitializationSubState.TryingToLoadCharacterState, TryLoadCharacterState);
			Initialize(LevelInitializationSubState.TryingToResetResourcesAmount, TryResetResourcesAmount);
			Initialize(LevelInitializationSubState.PrespawningPool, PrespawnPool);

			Initialize(LevelInitializationSubState.LoadingMapTexture, LoadingMapTexture);

			Initialize(LevelInitializationSubState.StartingLevel, () =>
			{
				_sceneManager.CurrentLevel.OnLevelStarted();
				_gameProgress.OnLevelStarted(_levelName, _mode);
			});

			// Only FromSave, Continue and Restart count as loading a save; every other mode is
			// treated as a new game here.
			if (IsLoadingSave() == false)
			{
				_game.OnNewGameStarted();
			}

			SaveJitWarmup.Run();
			SubState = LevelInitializationSubState.Done;

			// Survival runs never get the delayed start save.
			if (_isSurvivalMode == false)
			{
				TrySave().Forget();
			}

			RestartKilledSounds().Forget();
		}

		private void LoadingMapTexture()
		{
			// Map state is only restored when resuming mid-level, from the most recent save of
			// type None.
			if (IsLoadingSave() && _loadLevelFromStart == false)
			{
				_mapManager.Load(_gameProfile.GetLastSave(SaveType.None));
			}
		}

		private void TryLoadProgress()
		{
			// Restart rolls progress back to the level-start save and clears this level's
			// progress; LevelDemo resets all progress; FromSave and Continue load the save named
			// by the LoadingInfo; remaining modes keep current progress.
			switch (_mode)
			{
				case LoadMode.Restart when IsLoadingSave():
				{
					SavedGame saveToRestart = _gameProfile.GetLastSave(SaveType.LevelStart);
					_gameProgress.Load(saveToRestart);
					_gameProgress.ResetLevelProgress(_levelName);
					return;
				}
				case LoadMode.LevelDemo when !IsLoadingSave():
					_gameProgress.Reset();
					return;
			}

			if (IsLoadingSave())
			{
				SavedGame saveToLoad = _gameProfile.GetSave(_loadingInfo);
				_gameProgress.Load(saveToLoad);
			}
		}

		private void TryResetResourcesAmount()
		{
			// Movement input is re-enabled on every initialization, whether or not keys are reset.
			_input.WASDEnabled = true;
			
			// Keys are reset only when the level starts from its beginning outside survival; a
			// mid-level resume keeps the loaded amounts.
			if (_loadLevelFromStart && _isSurvivalMode == false)
			{
				_playerInventory.ResetAmount(new PPRHD_ResourceType[]
				{
					PPRHD_ResourceType.key_red, PPRHD_ResourceType.key_blue, PPRHD_ResourceType.key_yellow
				});
			}
		}

		public bool IsLoadingSave() =>
			IsLoadingSaveInternal(_mode);

		private bool IsLoadingSaveInternal(LoadMode mode) =>
			IsLoadingSave(mode);

		/// <summary>
		/// Static; LoadingState also calls it when choosing which scene to load.
		/// </summary>
		public static bool IsLoadingSave(LoadMode mode)
		{
			return mode is LoadMode.FromSave
				or LoadMode.Continue
				or LoadMode.Restart;
		}

		private void TryLoadLevel()
		{
			// A shared camera position takes precedence over any save data.
			if (SharedCameraPosition.TryGetSharedPosition(out SharedCameraPosition cameraPosition, true))
			{
				_sceneManager.CurrentLevel.Load(cameraPosition);
				return;
			}

			if (IsLoadingSave())
			{
				if (_loadLevelFromStart == false)
				{
					_sceneManager.CurrentLevel.TryLoadFromSave();
				}
				else
				{
					// At level start the saved difficulty for this level replaces the
					// NewGameDifficulty copied from the LoadingInfo in OnEnter.
					if (_gameProgress.TryGetSavedLevel(_sceneManager.CurrentLevel.LevelName, out LevelProgress progress))
					{
						_levelInfo.NewGameDifficulty = progress.SerializedDifficulty;
					}
				}
			}
		}

		private void TryLoadCharacterState()
		{
			// Modes outside both groups, such as ByName, ByNum or Survival, leave the character
			// untouched.
			if (IsLoadingSave())
			{
				_gameProgress.LoadCharacter();
			}
			else if (_mode is LoadMode.NewGame or LoadMode.LevelDemo)
			{
				Character.Current.Load(null);
			}
		}

		private void PrespawnPool()
		{
			// Each call passes a prefab and an instance count to the pool; counts range from 1 for
			// the player-only fire effects to 100.
			_pool.Prespawn(_visualEffectsData.DeathConfirmationMarker, 10);
			_pool.Prespawn(_visualEffectsData.CriticalHitVfx, 10);
			_pool.Prespawn(_visualEffectsData.DoubeDamageParticles, 10);
			_pool.Prespawn(_visualEffectsData.ShieldBroken, 10);
			_pool.Prespawn(_visualEffectsData.ShieldBlock, 50);
			_pool.Prespawn(_visualEffectsData.PariclesMuzzleHit, 100);
			_pool.Prespawn(_visualEffectsData.PariclesMuzzleHit_Damaged, 100);
			_pool.Prespawn(_visualEffectsData.PariclesMuzzleHitAI, 100);
			_pool.Prespawn(_visualEffectsData.BulletTrace, 100);
			_pool.Prespawn(_visualEffectsData.ParticlesPaperHit, 100);
			_pool.Prespawn(_visualEffectsData.RailgunTrace, 5);
			_pool.Prespawn(_visualEffectsData.Explosion, 5);
			_pool.Prespawn(_visualEffectsData.PistolShell, 100);
			_pool.Prespawn(_visualEffectsData.ShotgunShell, 25);
			_pool.Prespawn(_visualEffectsData.ParticlesErazer, 5);
			_pool.Prespawn(_visualEffectsData.DuctTapePiecesPlayer, 5);
			_pool.Prespawn(_visualEffectsData.PencilParticles, 5);
			_pool.Prespawn(_visualEffectsData.ParticlesMetalHit, 25);
			_pool.Prespawn(_visualEffectsData.ParticlesMetalDestroyed, 25);

			_pool.Prespawn(_visualEffectsData.ParticlesBloodHit, 50);
			_pool.Prespawn(_visualEffectsData.ParticlesBloodHitMedium, 50);
			_pool.Prespawn(_visualEffectsData.ParticlesBloodHitBig, 25);
			_pool.Prespawn(_visualEffectsData.ParticlesBloodHitBigCont, 25);
			_pool.Prespawn(_visualEffectsData.ParticlesBloodDrops, 25);
			_pool.Prespawn(_visualEffectsData.ParticlesBloodSmallDrop, 50);
			_pool.Prespawn(_visualEffectsData.ParticlesBloodTrail, 100);
			_pool.Prespawn(_visualEffectsData.CustomBloodHitBig, 25);
			_pool.Prespawn(_visualEffectsData.GibsGeneric, 25);
			_pool.Prespawn(_visualEffectsData.GibsSimpleOrganic, 10);

			_pool.Prespawn(_visualEffectsData.BulletHitDecal, 100);
			// Each prefab in these decal lists gets 25 instances.
			foreach (GameObject prefab in _visualEffectsData.BloodDecalsWall)
			{
				_pool.Prespawn(prefab, 25);
			}

			foreach (GameObject prefab in _visualEffectsData.BloodDecalsBigStain)
			{
				_pool.Prespawn(prefab, 25);
			}

			foreach (GameObject prefab in _visualEffectsData.BloodDecalsFloorAndCeiling)
			{
				_pool.Prespawn(prefab, 25);
			}

			foreach (GameObject prefab in _visualEffectsData.BloodDecalsSpray)
			{
				_pool.Prespawn(prefab, 25);
			}

			foreach (GameObject prefab in _visualEffectsData.SmokeDecalPrefab)
			{
				_pool.Prespawn(prefab, 25);
			}

			_pool.Prespawn(_visualEffectsData.SmokePuff, 10);
			_pool.Prespawn(_visualEffectsData.Sparks, 10);
			_pool.Prespawn(_visualEffectsData.Spawn, 15);
			_pool.Prespawn(_visualEffectsData.SpawnLong, 15);
			_pool.Prespawn(_visualEffectsData.PencilSharpening, 10);
			_pool.Prespawn(_visualEffectsData.PencilDust, 10);
			_pool.Prespawn(_visualEffectsData.ElectricSparkOnce, 10);
			_pool.Prespawn(_visualEffectsData.ElectricSparkOnce_Light, 10);
			_pool.Prespawn(_visualEffectsData.FireStatusEffect, 10);
			_pool.Prespawn(_visualEffectsData.FireStatusEffect_Player, 1);
			_pool.Prespawn(_visualEffectsData.StatusEffectFireEnd, 10);
			_pool.Prespawn(_visualEffectsData.FireSmokeTimed, 10);
			_pool.Prespawn(_visualEffectsData.FireExtinguish_Player, 1);
			_pool.Prespawn(_visualEffectsData.HealParticles, 3);
			// GetPickupPrefab logs and returns null when the blood archetype is missing from game
			// data, and that null is passed on to Prespawn.
			_pool.Prespawn(GetPickupPrefab(PPRHD_ItemPickupType.blood), 10);
		}

		private async UniTask TrySave()
		{
			try
			{
				// Waits one second of scaled time; destroying this state cancels the wait and
				// skips the save.
				await UniTask.WaitForSeconds(1.0f, false, cancellationToken: DestroyCancellationToken.Token);
			}
			catch (OperationCanceledException)
			{
				return;
			}

			bool isLoadingSave = IsLoadingSave();

			// Reads as: a non-save load in NewGame, ByName, ByNum or LevelDemo, or a save load at
			// level start, writes a LevelStart save tagged start; other non-save modes such as
			// FirstScene get an AutoSave; a mid-level save resume writes nothing.
			if (isLoadingSave == false && _mode is LoadMode.NewGame or LoadMode.ByName or LoadMode.ByNum
				    or LoadMode.LevelDemo ||
			    (isLoadingSave && _loadLevelFromStart))
			{
				_gameGlobal.Save(SaveType.LevelStart, "start");
			}
			else if (isLoadingSave == false)
			{
				_gameGlobal.Save(SaveType.AutoSave, "start");
			}
		}

		private async UniTask RestartKilledSounds()
		{
			try
			{
				// Same cancellable one-second delay as TrySave before restarting emitters.
				await UniTask.WaitForSeconds(1, false, cancellationToken: DestroyCancellationToken.Token);
			}
			catch (OperationCanceledException)
			{
				return;
			}

			_gameSounds.RestartKilledEmitters();
		}

		private GameObject GetPickupPrefab(PPRHD_ItemPickupType archetypeToSpawn)
		{
			if (_gameData.PickUpArchetypes.TryGetValue(archetypeToSpawn, out GameObject archetypesPickup) == false)
			{
				Debug.LogError("No archetype " + archetypeToSpawn + " was found in Game Data!");
				return null;
			}

			return archetypesPickup;
		}
	}
}
