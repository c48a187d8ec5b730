/*
 * Shows up to three friend leaderboard rows for one level, loaded from Steam on Start or when
 * Refresh is called. Refresh cancels any earlier run through a shared token source and hides the
 * list, which stays hidden if Steam is absent or disconnected, the option is off, or no friend
 * other than the player has an entry. In Time mode it also passes the player's own time to the
 * profile. Rows are pooled in _entries with the template first, copied or destroyed to fit the
 * count, then faded in.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Extensions;
using Progress;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Options;
using Steamworks.Data;

[RequireComponent(typeof(CanvasGroup))]
public class PPRHD_FriendScoresList : MonoBehaviour
{
    public PPRHD_FriendScoresListEntry entryTemplate;
    
    public enum LeaderboardMode { Time, Score, Waves, Survival, SurvivalWaves }
    public LeaderboardMode mode;

    public string levelName = "arena_test";

    [Inject] private ISteam _steam;
    [Inject] private IGameProfile _gameProfile;
    [Inject] private IGameOptions _gameOptions;

    public float fadeInDuration = 0.25f;

    private CancellationTokenSource _refreshCts;
    private CanvasGroup _canvasGroup;
    private readonly List<PPRHD_FriendScoresListEntry> _entries = new();

    private Tween _fadeTween;

    private void Awake()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
        _canvasGroup.alpha = 0f;
    }

    private void Start()
    {
        Refresh().Forget();
    }
    private void OnDestroy()
    {
        _refreshCts?.Cancel();
        _refreshCts?.Dispose();
        _refreshCts = null;
        _fadeTween?.Kill();   
    }

    public async UniTask Refresh()
    {
        _refreshCts?.Cancel();
        _refreshCts?.Dispose();
        _refreshCts = new CancellationTokenSource();
        CancellationToken ct = _refreshCts.Token;
        
        _fadeTween?.Kill();
        if (_canvasGroup != null)
        {
            _canvasGroup.alpha = 0f;
        }
        gameObject.SetActive(false);

        if (_steam == null || entryTemplate == null)
        {
            return;
        }

        if (!_steam.IsConnected.Value)
        {
            return;
        }

        if (_gameOptions != null && !_gameOptions.ShowFriendScoresList.Value)
        {
            return;
        }

        LeaderboardEntry[] scores = mode == LeaderboardMode.Time
            ? await _steam.GetLevelTimeFriends(levelName)
            : await _steam.GetLevelScoreFriends(levelName);
        // After the await the component may have been destroyed or a newer Refresh may have
        // started; either case stops here.
        if (this == null || ct.IsCancellationRequested)
        {
            return;
        }

        SteamId mySteamId = SteamClient.SteamId;

        if (mode == LeaderboardMode.Time)
        {
            LeaderboardEntry mine = scores.FirstOrDefault(e => e.User.Id == mySteamId);
            // A struct default with Score 0 stands for no own entry and is skipped; times are
            // milliseconds, so 83500 syncs as 83.5 seconds.
            if (mine.Score > 0 && _gameProfile != null)
            {
                _gameProfile.SyncBestTimeFromLeaderboard(levelName, mine.Score / 1000f);
            }
        }
        
        
        LeaderboardEntry[] opponents = scores
            .Where(e => e.User.Id != mySteamId)
            .ToArray();
        
        if (opponents.Length == 0)
        {
            gameObject.SetActive(false);
            return;
        }

        List<LeaderboardEntry> top = scores.Take(3).ToList();
        // If the player is among the first three entries those three are shown; otherwise the
        // first three other friends are. With A, me, B, C the list is A, me, B; with A, B, C, me
        // it is A, B, C.
        List<LeaderboardEntry> display = top.Any(e => e.User.Id == mySteamId) ? top : opponents.Take(3).ToList();

        gameObject.SetActive(true);
        if (_entries.Count == 0)
        {
            _entries.Add(entryTemplate);
        }
        // Never removes the last row, so index 0 is always there to copy.
        while (_entries.Count > display.Count && _entries.Count > 1)
        {
            PPRHD_FriendScoresListEntry pooled = _entries[^1];
            _entries.RemoveAt(_entries.Count - 1);
            if (pooled != null)
            {
                Destroy(pooled.gameObject);
            }
        }
        while (_entries.Count < display.Count)
        {
            _entries.Add(_entries[0].Copy());
        }

        for (int i = 0; i < display.Count; i++)
        {
            _entries[i].gameObject.SetActive(true);
            _entries[i].SetupEntry(display[i], i, FormatScore(display[i].Score));
        }

        
        if (_canvasGroup != null)
        {
            _canvasGroup.alpha = 0f;
            _fadeTween = _canvasGroup.DOFade(1f, fadeInDuration).SetEase(Ease.OutQuad).SetUpdate(true);
        }
    }
    
    private string FormatScore(int score)
    {
        switch (mode)
        {
            case LeaderboardMode.Score:
                // N0 with invariant culture groups thousands with commas, which become spaces:
                // 1234567 shows as 1 234 567.
                return score.ToString("N0", System.Globalization.CultureInfo.InvariantCulture).Replace(",", " ");
            case LeaderboardMode.Waves:
                // Integer division by a million, so 3500000 shows as 3.
                return (score / 1000000).ToString();
            default:
                return PPRHD_FriendScoresListEntry.FormatTime(score);
        }
    }
}
