// Stand-in for Facepunch.Steamworks: no Steam client runs here, so SteamClient.Init throws as the
// real one does when it cannot connect, and every query answers "not connected / nothing": no user,
// no leaderboards, no achievements, no DLC, no cloud files.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks
{
    public struct SteamId
    {
        public ulong Value;

        public static implicit operator ulong(SteamId value) => value.Value;

        public override string ToString() => Value.ToString();
    }

    public struct AppId
    {
        public uint Value;

        public static implicit operator AppId(uint value) => new AppId { Value = value };

        public override string ToString() => Value.ToString();
    }

    public struct Friend
    {
        public SteamId Id;

        public string Name => "[unknown]";
    }

    public static class SteamClient
    {

        public static SteamId SteamId => default;

        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            throw new Exception("Steam client is not running: SteamClient.Init could not connect (app " + appid + ")");
        }

        /// <summary>
        /// Does nothing here. Facepunch's RunCallbacks runs Steam's pending callbacks and raises
        /// their events, such as OnDlcInstalled.
        /// </summary>
        public static void RunCallbacks()
        {
        }

        public static void Shutdown()
        {
        }
    }

    public static class SteamApps
    {
        /// <summary>
        /// Never raised here. In Facepunch.Steamworks it fires through RunCallbacks when Steam
        /// reports that a DLC was installed.
        /// </summary>
        public static event Action<AppId> OnDlcInstalled;

        public static bool IsDlcInstalled(AppId appid) => false;
    }

    public static class SteamUserStats
    {
        public static bool RequestCurrentStats() => false;

        public static bool StoreStats() => false;

        public static bool ResetAll(bool includeAchievements) => false;

        public static Task<Leaderboard?> FindLeaderboardAsync(string name) => Task.FromResult<Leaderboard?>(null);
    }

    public static class SteamFriends
    {

        public static Task<Image?> GetMediumAvatarAsync(SteamId steamid) => Task.FromResult<Image?>(null);
    }

    public static class SteamRemoteStorage
    {

        // Setting it asks Steam, which is not there: the value stays false.
        public static bool IsCloudEnabledForApp
        {
            get => false;
            set { }
        }

        public static bool IsCloudEnabled => false;

        public static ulong QuotaBytes => 0;

        public static ulong QuotaUsedBytes => 0;

        public static IEnumerable<string> Files => Array.Empty<string>();

        public static bool FileExists(string filename) => false;

        public static bool FileWrite(string filename, byte[] data) => false;

        public static byte[] FileRead(string filename) => null;

        public static bool FileDelete(string filename) => false;

        public static DateTime FileTime(string filename) => default;
    }
}

namespace Steamworks.Data
{
    public enum LeaderboardSort
    {
        Ascending = 1,
        Descending = 2,
    }

    public enum LeaderboardDisplay
    {
        Numeric = 1,
        TimeSeconds = 2,
        TimeMilliSeconds = 3,
    }

    public struct Color
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;
    }

    public struct Image
    {
        public uint Width;
        public uint Height;
        public byte[] Data;

        public Color GetPixel(int x, int y)
        {
            var i = (y * (int)Width + x) * 4;
            return new Color { r = Data[i], g = Data[i + 1], b = Data[i + 2], a = Data[i + 3] };
        }
    }

    public struct LeaderboardEntry
    {
        public Friend User;
        public int Score;
    }

    public struct LeaderboardUpdate
    {
        public int Score;
    }

    // Only reachable through a found leaderboard, which the stand-in never returns; its calls answer
    // as a disconnected client would: no result.
    public struct Leaderboard
    {
        public string Name => null;

        public Task<LeaderboardUpdate?> SubmitScoreAsync(int score, int[] details = null) => Task.FromResult<LeaderboardUpdate?>(null);

        public Task<LeaderboardEntry[]> GetScoresFromFriendsAsync() => Task.FromResult<LeaderboardEntry[]>(null);
    }

    public struct Achievement
    {
        public string Identifier { get; }

        public Achievement(string name)
        {
            Identifier = name;
        }

        public bool Trigger(bool apply = true) => false;
    }
}
