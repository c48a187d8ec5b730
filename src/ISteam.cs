/*
 * Contract for Steam features: connection state as a reactive property, Steam Deck detection,
 * achievements, and per-level time and score leaderboards with friends-only queries. It also
 * covers DLC ownership checks and an observable stream of newly installed DLC app ids.
 */
using System;
using Cysharp.Threading.Tasks;
using Steamworks.Data;
using UniRx;


public interface ISteam
{
    IReadOnlyReactiveProperty<bool> IsConnected { get; }
    
    bool IsRunningOnSteamDeck { get; }

    void UnlockAchievement(string achievementId);

    void ResetAllAchievements();

    UniTask SubmitLevelTime(string levelName, float seconds);
    UniTask SubmitLevelScore(string levelName, int score);

    UniTask<LeaderboardEntry[]> GetLevelTimeFriends(string levelName);
    UniTask<LeaderboardEntry[]> GetLevelScoreFriends(string levelName);

    bool IsDlcInstalled(uint dlcAppId);
    IObservable<uint> DlcInstalled { get; }
}
