/*
 * Polls the game once per frame through a UniRx subscription made at injection and writes what it
 * finds into the static AutosplitData fields, ending the subscription on Dispose. Each tick sets
 * the state, then adds frame time if that state is Play, then updates the level fields, so the
 * time step always sees the state written in the same tick. An exception anywhere in a tick skips
 * the rest of that tick, and the next frame tries again.
 */
using StateMachine;
using Zenject;
using UniRx;
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using Scenes;
using Progress;
using UI;

public class AutosplitDataUpdater : IDisposable
{
	[Inject] private IGameStateMachine _gameStateMachine;
	[Inject] private ISceneManager _sceneManager;
	[Inject] private ILevelsConfig _levelsConfig;
	[Inject] private IGameUI _gameUI;

	private IDisposable _updateDisposable;
	private AutosplitData.State[] _allStates;
	private string _lastActiveScene;

	[Inject]
	private void Construct()
	{
		_updateDisposable = Observable.EveryUpdate()
			.Subscribe(_ => Update());
		
		_allStates = EnumTools.GetValues<AutosplitData.State>().ToArray();
	}
	private void Update()
	{
		try
		{
			UpdateState();
			UpdateInGameTime();
			UpdateCurrentLevel();
		}
		catch (Exception)
		{
			
		}
	}

	private void UpdateState()
	{
		string currentGameState = _gameStateMachine.CurrentState.Value.GetType().Name;
		currentGameState = currentGameState switch
		{
			"IPlayState" when _gameUI.CurrentWindow.Value is PPRHD_UI_LevelEndScreen => "VictoryState",
			"LevelInitializationState" or "ShadersPrewarmState" => "LoadingState",
			"DeadState" => "DeathState",
			_ => currentGameState
		};
		
		// Takes the first enum value whose name is contained in the type name, in declaration
		// order, so "PauseState" gives Pause; no match gives default, which is Other.
		AutosplitData.State currentAutosplitState = _allStates.FirstOrDefault(s => currentGameState.Contains(s.ToString()));
		
		AutosplitData.state = currentAutosplitState;
		AutosplitData.stateName = currentAutosplitState.ToString();
		AutosplitData.stateId = (int)currentAutosplitState;
	}
	// In-Game Time increments on deltaTime till reset - frame dependent
	private static void UpdateInGameTime()
	{
		if (AutosplitData.state == AutosplitData.State.Play)
		{
			AutosplitData.inGameTime += UnityEngine.Time.deltaTime;
		}
	}
	private void UpdateCurrentLevel()
	{
		string activeScene = _sceneManager.ActiveScene;
        
		if (activeScene == _lastActiveScene)
			return;

		_lastActiveScene = activeScene;
        
		if (Scenes.SceneManager.IsLevel(activeScene))
		{
			AutosplitData.levelName = Localization.LocalizationService.Localized(activeScene);
			// Offset by one so an index of 0 becomes id 1, distinct from the menu's 0 and other
			// scenes' -1.
			AutosplitData.levelID = _levelsConfig.GetLevelIndex(activeScene) + 1;
			AutosplitData.isRunning = AutosplitData.IS_RUNNING;
		}
		else if (activeScene == "Main_Menu")
		{
			AutosplitData.levelName = nameof(AutosplitData.State.Menu);
			AutosplitData.levelID = 0;
		}
		else
		{
			AutosplitData.levelName = nameof(AutosplitData.State.Other);
			AutosplitData.levelID = -1;
		}
	}

	public void Dispose()
	{
		_updateDisposable?.Dispose();
	}
}
