using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Collapses bursts of identical DOTween log messages: this keeps the first
/// occurrence of each distinct message and drops the rest.
/// </summary>
public static class DOTweenLogGuard
{
    /// <summary>
    /// First copies are logged only while at most 32 distinct keys exist. Tracking stops adding
    /// keys at 256 and pools new messages under "other". Keys are cut to 300 characters.
    /// </summary>
    private const int MaxLoggedKeys = 32;
    private const int MaxTrackedKeys = 256;
    private const int KeyLength = 300;
    private const string OtherKey = "other";

    /// <summary>Messages accepted by the logger since the last ResetStats.</summary>
    public static int Total { get; private set; }

    /// <summary>Messages rejected since the last ResetStats.</summary>
    public static int Suppressed { get; private set; }

    /// <summary>Occurrence count per distinct message, accepted or not.</summary>
    public static IReadOnlyDictionary<string, int> Counts => _counts;

    private static readonly Dictionary<string, int> _counts = new();

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void Init()
    {
        ResetStats();
        Hook();
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    /// <summary>Clears the counters, e.g. at the start of a measurement.</summary>
    public static void ResetStats()
    {
        _counts.Clear();
        Total = 0;
        Suppressed = 0;
    }

    // Re-hooking on every scene keeps the guard active for the whole session.
    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode) => Hook();

    /// <summary>
    /// Replaces any other onWillLog handler, so this guard is the only filter.
    /// </summary>
    private static void Hook() => DOTween.onWillLog = OnWillLog;

    private static bool OnWillLog(LogType logType, object message)
    {
        // Counts every message routed here, including ones later suppressed.
        Total++;

        var key = MakeKey(message);
        // Once 256 keys exist, unseen messages count under "other", which itself becomes a 257th
        // key.
        if (_counts.ContainsKey(key) == false && _counts.Count >= MaxTrackedKeys)
            key = OtherKey;

        _counts.TryGetValue(key, out var count);
        _counts[key] = ++count;

        // The count includes this key, so once 32 distinct keys exist, even a new message's first
        // copy is dropped; the 33rd distinct message is never shown.
        if (count == 1 && _counts.Count <= MaxLoggedKeys)
            return true;

        Suppressed++;
        // Reports at 10, 100, 1000 copies and so on, keeping the console quiet between.
        if (IsPowerOfTen(count))
        {
            Debug.LogFormat(LogType.Warning, LogOption.NoStacktrace,
                null, "[DOTweenLogGuard] {0} copies of: {1}", count, key);
        }

        // Returning false tells DOTween to skip the log.
        return false;
    }

    private static string MakeKey(object message)
    {
        // A null message becomes an empty key, so all null messages share one entry.
        var text = message as string ?? message?.ToString() ?? string.Empty;
        var key = new StringBuilder();
        string frame = null;

        // Lines not starting with "at " form the message text. Adding one caller frame keeps the
        // same text from different call sites apart.
        foreach (var raw in text.Split('\n'))
        {
            var line = raw.Trim();
            if (line.Length == 0)
                continue;

            if (line.StartsWith("at ", System.StringComparison.Ordinal) == false)
            {
                key.Append(line).Append(' ');
                continue;
            }

            // Keep the first non-engine frame of the stack trace.
            if (frame == null && IsEngineFrame(line) == false)
                frame = StripAddress(line);
        }

        if (frame != null)
            key.Append(frame);

        // Messages that differ only past 300 characters share a key.
        return key.Length <= KeyLength ? key.ToString() : key.ToString(0, KeyLength);
    }

    private static bool IsEngineFrame(string frame) =>
        frame.StartsWith("at UnityEngine.", System.StringComparison.Ordinal) ||
        frame.StartsWith("at System.", System.StringComparison.Ordinal) ||
        frame.StartsWith("at DG.Tweening.", System.StringComparison.Ordinal);

    private static string StripAddress(string frame)
    {
        // Cuts the frame at " [0x", so the same call site compares equal each time.
        var address = frame.IndexOf(" [0x", System.StringComparison.Ordinal);
        return address > 0 ? frame.Substring(0, address) : frame;
    }

    private static bool IsPowerOfTen(int value)
    {
        // For example, 10 and 100 pass, 20 reduces to 2 and fails, and 1 fails.
        if (value < 10)
            return false;
        while (value % 10 == 0)
            value /= 10;
        return value == 1;
    }
}
