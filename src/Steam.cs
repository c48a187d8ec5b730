/*
 * Wraps the Steamworks client: the constructor initializes it, pumps its callbacks every frame and
 * sets IsConnected, and the other members check IsConnected and do nothing or return empty or null
 * when Steam did not start. After injection, leaderboards for each configured level are looked up
 * and cached by name, and the submit and query methods reuse that cache through EnsureBoard. DLC
 * install events are forwarded through DlcInstalled. Shutdown runs once, from Dispose or
 * application quit, and detaches handlers before closing the client.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Progress;
using Steamworks;
using Steamworks.Data;
using UnityEngine;
using UniRx;
using Zenject;

public class Steam : ISteam, IDisposable
{
	private const uint ID = 0;
	private readonly ReactiveProperty<bool> _isConnected = new(false);
	private readonly CompositeDisposable _disposable = new();
	private readonly Dictionary<string, Leaderboard> _boards = new();
	private readonly Subject<uint> _dlcInstalled = new();
	private bool _isShutdown;

	public IReadOnlyReactiveProperty<bool> IsConnected => _isConnected;
	public bool IsRunningOnSteamDeck
	{
		get
		{
			string steamDeck = Environment.GetEnvironmentVariable("SteamDeck");
			return steamDeck == "1";
		}
	}

	public ISteam Instance { get; private set; }
	public IObservable<uint> DlcInstalled => _dlcInstalled;

	[Inject] private ILevelsConfig _levelsConfig;

	public Steam()
	{
		Instance = this;
		// If Init throws, only a warning is logged; IsConnected stays false and no callback pump,
		// DLC handler or quit handler is set up.
		try
		{
			SteamClient.Init(ID);
			Observable.EveryUpdate()
				.Subscribe(_ => SteamClient.RunCallbacks())
				.AddTo(_disposable);
			SteamApps.OnDlcInstalled += OnDlcInstalled;
			
			_isConnected.Value = true;
			Application.quitting += Shutdown;
			
			Debug.Log("Steam initialized!");
		}
		catch (Exception e)
		{
			Debug.LogWarning(e);
		}
	}

	[Inject]
	private void Construct()
	{
		// Runs after Zenject has filled _levelsConfig, which WarmupLeaderboards needs; Forget
		// starts it without waiting.
		if (_isConnected.Value)
		{
			WarmupLeaderboards().Forget();
		}
	}
	
	public void UnlockAchievement(string achievementId)
	{
		if (!_isConnected.Value)
		{
			return;
		}
		
		Achievement achievement = new(achievementId);
		achievement.Trigger();
	}
	public void ResetAllAchievements()
	{
		if (!_isConnected.Value)
		{
            return;
		}

		Debug.Log("ALL ACHIEVEMENTS RESETED");
		// Passing true resets achievements along with stats; StoreStats sends the reset and
		// RequestCurrentStats reloads the values.
		SteamUserStats.ResetAll(true);
		SteamUserStats.StoreStats();
		SteamUserStats.RequestCurrentStats();
	}

	#region Leaderboards

	private async UniTask WarmupLeaderboards()
	{
		if (_levelsConfig == null)
		{
			return;
		}

		foreach (string levelName in _levelsConfig.Levels)
		{
			if (string.IsNullOrEmpty(levelName))
			{
				continue;
			}

			// Boards are looked up one after another; time boards sort ascending, so a lower time
			// ranks higher.
			await EnsureBoard(TimeBoard(levelName), LeaderboardSort.Ascending, LeaderboardDisplay.TimeMilliSeconds);
			await EnsureBoard(ScoreBoard(levelName), LeaderboardSort.Descending, LeaderboardDisplay.Numeric);
		}
		Debug.Log($"Steam leaderboards ready: {_boards.Count}");
	}

	private async UniTask<Leaderboard?> EnsureBoard(string name, LeaderboardSort sort, LeaderboardDisplay display)
	{
		if (!_isConnected.Value)
		{
			return null;
		}

		// A cached board returns without a network call; a board that was not found is not cached,
		// so the next call searches again.
		if (_boards.TryGetValue(name, out var cached))
		{
			return cached;
		}

		try
		{
			Leaderboard? board = await SteamUserStats.FindLeaderboardAsync(name);
			if (board.HasValue)
			{
				_boards[name] = board.Value;
			}

			return board;
		}
		catch (Exception e)
		{
			Debug.LogWarning($"Steam: failed to find leaderboard '{name}': {e.Message}");
			return null;
		}
	}

	public async UniTask SubmitLevelTime(string levelName, float seconds)
	{
		if (!_isConnected.Value || string.IsNullOrEmpty(levelName))
		{
			return;
		}

		Leaderboard? board = await EnsureBoard(TimeBoard(levelName), LeaderboardSort.Ascending, LeaderboardDisplay.TimeMilliSeconds);
		if (!board.HasValue)
		{
			return;
		}

		// Seconds become whole milliseconds, so 12.3456 seconds is submitted as 12346.
		int timeMilliseconds = Mathf.RoundToInt(seconds * 1000f);
		
		await board.Value.SubmitScoreAsync(timeMilliseconds);
	}

	public async UniTask SubmitLevelScore(string levelName, int score)
	{
		if (!_isConnected.Value || string.IsNullOrEmpty(levelName))
		{
			return;
		}

		Leaderboard? board = await EnsureBoard(ScoreBoard(levelName), LeaderboardSort.Descending, LeaderboardDisplay.Numeric);
		if (!board.HasValue) return;

		await board.Value.SubmitScoreAsync(score);
	}

	public async UniTask<LeaderboardEntry[]> GetLevelTimeFriends(string levelName)
	{
		if (!_isConnected.Value || string.IsNullOrEmpty(levelName))
		{
			return Array.Empty<LeaderboardEntry>();
		}

		Leaderboard? board = await EnsureBoard(TimeBoard(levelName), LeaderboardSort.Ascending, LeaderboardDisplay.TimeMilliSeconds);
		if (!board.HasValue)
		{
			return Array.Empty<LeaderboardEntry>();
		}

		// A null query result becomes an empty array, so callers can enumerate without a null
		// check.
		return await board.Value.GetScoresFromFriendsAsync() ?? Array.Empty<LeaderboardEntry>();
	}

	public async UniTask<LeaderboardEntry[]> GetLevelScoreFriends(string levelName)
	{
		if (!_isConnected.Value || string.IsNullOrEmpty(levelName))
			return Array.Empty<LeaderboardEntry>();

		Leaderboard? board = await EnsureBoard(ScoreBoard(levelName), LeaderboardSort.Descending, LeaderboardDisplay.Numeric);
		if (!board.HasValue)
			return Array.Empty<LeaderboardEntry>();

		return await board.Value.GetScoresFromFriendsAsync() ?? Array.Empty<LeaderboardEntry>();
	}

	private static string TimeBoard(string levelName) => levelName + "_time";
	private static string ScoreBoard(string levelName) => levelName + "_score";

	#endregion

	#region DLC

	public bool IsDlcInstalled(uint dlcAppId)
	{
		return _isConnected.Value && SteamApps.IsDlcInstalled(dlcAppId);
	}

	private void OnDlcInstalled(AppId appId)
	{
		_dlcInstalled.OnNext(appId.Value);
	}

	#endregion

	public void Dispose()
	{
		Shutdown();
	}
	private void Shutdown()
	{
		// Makes repeat calls no-ops, since both application quit and Dispose reach this method.
		if (_isShutdown)
		{
			return;
		}

		_isShutdown = true;
		Application.quitting -= Shutdown;
		SteamApps.OnDlcInstalled -= OnDlcInstalled;
		_disposable.Dispose();
		// Handlers and the callback pump are removed even when Steam never connected; only a
		// connected client is shut down.
		if (!_isConnected.Value)
		{
			return;
		}
		_isConnected.Value = false;
		try
		{
			SteamClient.Shutdown();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}
}
