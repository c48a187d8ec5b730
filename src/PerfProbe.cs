/*
 * Samples Unity profiler counters every frame while running, averages them over five-second
 * windows of unscaled time, and writes each window both as one log line and as a row in a CSV
 * under the persistent data path. Begin builds one ProfilerRecorder per wanted counter that the
 * runtime exposes, Update adds each recorder's latest value to a running sum, and Report divides
 * the sums by the frame count before ResetWindow clears them. DOTween log totals are snapshotted
 * at each window start so a report shows only that window's logs. Census is separate and on
 * demand: it walks the live scene once and groups its expensive objects by root object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using DG.Tweening;
using DALDELOR.Scripts;
using Unity.Profiling;
using Unity.Profiling.LowLevel;
using Unity.Profiling.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;

/// <summary>
///     Cheap recurring counters plus an on-demand census: average frame cost every five seconds, a CSV to line up with
///     what the player saw, and a census that names the expensive objects per location. Set <see cref="ViewLabel" /> to
///     the spot under test before stepping through it.
/// </summary>
public class PerfProbe : MonoBehaviour
{
    /// <summary>
    /// The Ps5Ms* constants are multiplied by the window's averages or log counts in Report to fill
    /// the three estimate columns; nothing else reads them.
    /// </summary>
    private const double Ps5MsPerDrawCall = 0.0008;

    private const double Ps5MsPerParticleSystem = 0.003;
    private const double Ps5MsPerDOTweenLog = 8.7;
    private const double Ps5MsPerMutedDOTweenLog = 1.8;
    private const float WindowSeconds = 5f;

    private const string CsvHeader =
        "time,scene,view,frames,main_ms,gpu_ms,lights_ms,draws,srp_batcher,setpass,tris,static,dynamic,instanced,skinned,ps_updated,ps_drawn,tweens,dotween_logs,dotween_muted,pickups,corpses,awake_bodies,ps5_draws_ms,ps5_particles_ms,ps5_dotween_ms";

    /// <summary>
    /// Labels whose averages Report adds up into the single draws figure; each must match a Label
    /// in Wanted, and a label with no recorder adds 0.
    /// </summary>
    private static readonly string[] DrawKindLabels =
    {
        "standard", "standardInstanced", "standardIndirect", "srpBatcher",
        "brg", "brgIndirect", "nullGeometry", "nullGeometryIndirect",
    };

    /// <summary>
    /// Counter and Category must both match a profiler handle's name and category exactly for
    /// CreateMetrics to record it. CountSamples makes Read take how many times the marker ran in
    /// the last frame, not its value.
    /// </summary>
    private static readonly (string Counter, string Category, string Label, bool CountSamples)[] Wanted =
    {
        ("Main Thread", "Internal", "main", false),
        ("GPU Frame Time", "Render", "gpu", false),
        ("LightLateUpdate", "Other", "lights", false),
        ("Active Dynamic Bodies", "Physics", "awakeBodies", false),
        ("Standard Draw Calls Count", "Render", "standard", false),
        ("Standard Instanced Draw Calls Count", "Render", "standardInstanced", false),
        ("Standard Indirect Draw Calls Count", "Render", "standardIndirect", false),
        ("SRP Batcher Draw Calls Count", "Render", "srpBatcher", false),
        ("BRG Draw Calls Count", "Render", "brg", false),
        ("BRG Indirect Draw Calls Count", "Render", "brgIndirect", false),
        ("Null Geometry Draw Calls Count", "Render", "nullGeometry", false),
        ("Null Geometry Indirect Draw Calls Count", "Render", "nullGeometryIndirect", false),
        ("SetPass Calls Count", "Render", "setpass", false),
        ("Triangles Count", "Render", "tris", false),
        ("Static Batched Draw Calls Count", "Render", "static", false),
        ("Dynamic Batched Draw Calls Count", "Render", "dynamic", false),
        ("Instanced Batched Draw Calls Count", "Render", "instanced", false),
        ("Visible Skinned Meshes Count", "Render", "skinned", false),
        ("ParticleSystem.Update2", "Particles", "psUpdated", true),
        ("ParticleSystem.Draw", "Render", "psDrawn", true),
    };

    /// <summary>
    /// Keyed by the Label column of Wanted; it stays empty while the probe is stopped.
    /// </summary>
    private readonly Dictionary<string, Metric> _metrics = new();
    private int _frames;
    /// <summary>
    /// Both fields are DOTweenLogGuard totals captured by ResetWindow, so Report can subtract them
    /// and show only this window's logs.
    /// </summary>
    private int _dotweenMutedAtStart;
    private int _dotweenTotalAtStart;
    /// <summary>
    /// Taken from Time.unscaledTime, so pausing or changing the time scale does not stretch a
    /// window.
    /// </summary>
    private float _windowStart;
    public string ViewLabel { get; set; } = "-";
    public bool IsRunning { get; private set; }

    public static string OutputFolder =>
        Path.Combine(Application.persistentDataPath, "Perf");

    public void Toggle()
    {
        if (IsRunning)
            Stop();
        else
            Begin();
    }

    /// <summary>
    /// A second Begin while running returns early, so it never creates a second set of recorders.
    /// </summary>
    public void Begin()
    {
        if (IsRunning) return;
        CreateMetrics();
        ResetWindow();
        IsRunning = true;
        Log($"[PerfProbe] started, one line every {WindowSeconds:F0} s");
    }

    /// <summary>
    /// Disposing each recorder releases its profiler buffer; Begin must recreate them through
    /// CreateMetrics before sampling resumes.
    /// </summary>
    public void Stop()
    {
        if (!IsRunning) return;
        IsRunning = false;
        foreach (var metric in _metrics.Values) metric.Recorder.Dispose();
        _metrics.Clear();
        Log("[PerfProbe] stopped");
    }

    private void OnDestroy()
    {
        // Stop returns early when already stopped, so destroying a stopped probe does nothing.
        Stop();
    }

    /// <summary>
    /// Starts a fresh window at once, dropping whatever the current one had gathered without
    /// reporting it.
    /// </summary>
    public void RestartWindow()
    {
        if (IsRunning) ResetWindow();
    }

    private void Update()
    {
        if (!IsRunning) return;
        // The frame that crosses the five-second mark is still added before Report runs, so it
        // counts toward the closing window.
        foreach (var metric in _metrics.Values) metric.Sum += Read(metric);
        _frames++;
        if (Time.unscaledTime - _windowStart < WindowSeconds) return;
        Report();
        ResetWindow();
    }

    private void CreateMetrics()
    {
        // GetAvailable fills the list with every counter and marker the running build exposes; the
        // Wanted entries are looked up among them.
        var available = new List<ProfilerRecorderHandle>();
        ProfilerRecorderHandle.GetAvailable(available);
        foreach (var handle in available)
        {
            var description = ProfilerRecorderHandle.GetDescription(handle);
            foreach (var wanted in Wanted)
            {
                if (wanted.Counter != description.Name) continue;
                if (wanted.Category != description.Category.Name) continue;
                // If two handles share a name and category, the first one found wins.
                if (_metrics.ContainsKey(wanted.Label)) continue;
                _metrics[wanted.Label] = new Metric
                {
                    Recorder = new ProfilerRecorder(handle, 1,
                        ProfilerRecorderOptions.Default | ProfilerRecorderOptions.StartImmediately),
                    IsDouble = description.DataType == ProfilerMarkerDataType.Double,
                    CountSamples = wanted.CountSamples,
                };
            }
        }

        // Counters with no matching handle are only logged; their Average stays 0 in every report.
        foreach (var wanted in Wanted)
            if (!_metrics.ContainsKey(wanted.Label))
                Log($"[PerfProbe] {wanted.Counter} is not available here");
    }

    private static double Read(Metric metric)
    {
        ProfilerRecorder recorder = metric.Recorder;
        // An invalid or still-empty recorder reads as 0, so it lowers the window average rather
        // than being skipped.
        if (!recorder.Valid || recorder.Count == 0) return 0;
        // For the particle markers this is the call count of the last frame; for example, 40
        // systems updated gives 40 and not their time.
        if (metric.CountSamples) return recorder.GetSample(recorder.Count - 1).Count;
        return metric.IsDouble ? recorder.LastValueAsDouble : recorder.LastValue;
    }

    /// <summary>
    /// Clears the sums and frame count together so the next Average divides a fresh sum by a fresh
    /// count.
    /// </summary>
    private void ResetWindow()
    {
        foreach (var metric in _metrics.Values) metric.Sum = 0;
        _frames = 0;
        _windowStart = Time.unscaledTime;
        _dotweenTotalAtStart = DOTweenLogGuard.Total;
        _dotweenMutedAtStart = DOTweenLogGuard.Suppressed;
    }

    private double Average(string label)
    {
        // Returns 0 for an unknown label or an empty window. For example, a main-thread sum of
        // 5,000,000,000 over 300 frames averages to 16,666,666.
        return _frames > 0 && _metrics.TryGetValue(label, out var metric) ? metric.Sum / _frames : 0;
    }

    private void Report()
    {
        // Guards the DOTween estimate against dividing by zero; the averages already return 0 when
        // no frames were counted.
        int frames = Math.Max(_frames, 1);
        // The 1e-6 factor turns the averaged nanosecond counters into milliseconds, so 16,666,666
        // becomes about 16.7 ms.
        double mainMs = Average("main") * 1e-6;
        double gpuMs = Average("gpu") * 1e-6;
        // Sums the per-frame averages of every draw kind, so a frame with 800 standard and 200 SRP
        // Batcher draws contributes 1000.
        double draws = DrawKindLabels.Sum(Average);
        double particles = Average("psUpdated");
        int dotweenLogs = DOTweenLogGuard.Total - _dotweenTotalAtStart;
        int dotweenMuted = DOTweenLogGuard.Suppressed - _dotweenMutedAtStart;
        int pickups = FindObjectsByType<PPRHD_ItemPickup>(FindObjectsInactive.Exclude).Length;
        int corpses = PPRHD_Corpse.Active.Count;
        double ps5Draws = draws * Ps5MsPerDrawCall;
        double ps5Particles = particles * Ps5MsPerParticleSystem;
        // Logs that were not muted use the larger constant and muted ones the smaller, and the
        // total is spread over the window's frames. For example, 10 logs with 4 muted over 300
        // frames gives (6 × 8.7 + 4 × 1.8) / 300 ≈ 0.2 ms.
        double ps5DOTween = ((dotweenLogs - dotweenMuted) * Ps5MsPerDOTweenLog
                             + dotweenMuted * Ps5MsPerMutedDOTweenLog) / frames;

        // InvariantCulture keeps the decimal point a dot. Items 24 and 25 are placed out of order
        // in the text, so their arguments come last in the list.
        Log(string.Format(CultureInfo.InvariantCulture,
            "[PerfProbe] {0} view {1} | {2} frames main {3:F1} ms gpu {4:F1} ms lights {24:F2} ms | draws {5:F0} " +
            "srp batcher {6:F0} setpass {7:F0} tris {8:F2}M | batched static {9:F0} dynamic {10:F0} " +
            "instanced {11:F0} skinned {12:F0} | particle systems updated {13:F0} drawn {14:F0} | tweens {15} " +
            "dotween logs {16} muted {17} | pickups {18} corpses {19} awake bodies {25:F0} | {20}| " +
            "ps5 estimate draws {21:F1} ms particles {22:F1} ms dotween {23:F1} ms",
            SceneManager.GetActiveScene().name, ViewLabel, _frames, mainMs, gpuMs, draws,
            Average("srpBatcher"), Average("setpass"), Average("tris") * 1e-6, Average("static"),
            Average("dynamic"), Average("instanced"), Average("skinned"), particles, Average("psDrawn"),
            DOTween.TotalActiveTweens(), dotweenLogs, dotweenMuted, pickups, corpses, GoreCountersText(),
            ps5Draws, ps5Particles, ps5DOTween, Average("lights") * 1e-6, Average("awakeBodies")));

        // The CSV fields must stay in the same order as CsvHeader. The time column is clock time
        // only, so rows are matched to what the player saw by that time and the view label.
        AppendCsv(string.Join(",",
            DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture),
            SceneManager.GetActiveScene().name,
            ViewLabel,
            Format(_frames),
            Format(mainMs),
            Format(gpuMs),
            Format(Average("lights") * 1e-6),
            Format(draws),
            Format(Average("srpBatcher")),
            Format(Average("setpass")),
            Format(Average("tris")),
            Format(Average("static")),
            Format(Average("dynamic")),
            Format(Average("instanced")),
            Format(Average("skinned")),
            Format(particles),
            Format(Average("psDrawn")),
            Format(DOTween.TotalActiveTweens()),
            Format(dotweenLogs),
            Format(dotweenMuted),
            Format(pickups),
            Format(corpses),
            Format(Average("awakeBodies")),
            Format(ps5Draws),
            Format(ps5Particles),
            Format(ps5DOTween)));
    }

    private static string GoreCountersText()
    {
        PPRHD_GoreManager manager = PPRHD_GoreManager.Instance;
        // With no gore manager the log line's gore section is empty. Otherwise the trailing space
        // after the last count separates it from the following "|".
        if (!manager) return string.Empty;
        var builder = new StringBuilder("gore ");
        foreach (var counter in manager.GoreTypeCounters)
            builder.Append(counter.GoreObjectType).Append(' ').Append(counter.GoreObjectList.Count).Append(' ');
        return builder.ToString();
    }

    private static string Format(double value)
    {
        // Prints at most two decimals and drops trailing zeros, so 3.0 becomes "3" and 2.456
        // becomes "2.46".
        return value.ToString("0.##", CultureInfo.InvariantCulture);
    }

    private static void AppendCsv(string row)
    {
        string folder = OutputFolder;
        if (folder == null) return;
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, "PerfProbe.csv");
        // A file whose first line differs from the current header, including an empty file, is
        // renamed with a timestamp so that columns of different layouts never mix in one file.
        if (File.Exists(path) && File.ReadLines(path).FirstOrDefault() != CsvHeader)
            File.Move(path, Path.Combine(folder, $"PerfProbe_{DateTime.Now:yyyyMMdd_HHmmss}_old.csv"));
        // A header is written only when the file is absent, either new or just moved aside, before
        // the row is appended.
        if (!File.Exists(path)) File.WriteAllText(path, CsvHeader + "\n");
        File.AppendAllText(path, row + "\n");
    }

    /// <summary>
    ///     Counts the particle systems, renderers, pickups, corpses, dynamic bodies and tweens the scene on
    ///     screen pays for, then prints them grouped by the root object they belong to. Writes the same text to
    ///     OutputFolder as a file.
    /// </summary>
    public void Census()
    {
        // Each Append* section queries the scene on its own, so the sections come from one pass
        // but not from one frame's state.
        var text = new StringBuilder();
        text.AppendLine($"[PerfCensus] {SceneManager.GetActiveScene().name} view {ViewLabel}");
        AppendParticles(text);
        AppendRenderers(text);
        AppendPickups(text);
        AppendCorpses(text);
        AppendAwakeBodies(text);
        AppendDecalsAndLights(text);
        AppendDOTween(text);
        string report = text.ToString();
        Log(report);
        string folder = OutputFolder;
        if (folder == null) return;
        Directory.CreateDirectory(folder);
        // Every call writes a new timestamped file instead of appending, so censuses from
        // different views stay separate.
        File.WriteAllText(Path.Combine(folder, $"Census_{DateTime.Now:yyyyMMdd_HHmmss}.txt"), report);
    }

    private static void AppendParticles(StringBuilder builder)
    {
        var byOwner = new Dictionary<string, int[]>();
        int all = 0;
        int playing = 0;
        int particles = 0;
        foreach (ParticleSystem system in FindObjectsByType<ParticleSystem>(FindObjectsInactive.Exclude))
        {
            // Grouping by root object and the outermost particle system puts all sub-emitters of
            // one effect on a single row.
            string key = $"{OwnerName(system.transform)} / {Clean(TopSystem(system).name)}";
            // Row slots: systems, playing, live particles, AlwaysSimulate culling, world
            // collision, in the order the table header prints them.
            if (!byOwner.TryGetValue(key, out var row)) byOwner[key] = row = new int[5];
            bool isPlaying = system.isPlaying;
            ParticleSystem.CollisionModule collision = system.collision;
            row[0]++;
            row[1] += isPlaying ? 1 : 0;
            row[2] += system.particleCount;
            row[3] += system.main.cullingMode == ParticleSystemCullingMode.AlwaysSimulate ? 1 : 0;
            row[4] += collision.enabled && collision.type == ParticleSystemCollisionType.World ? 1 : 0;
            all++;
            playing += isPlaying ? 1 : 0;
            particles += system.particleCount;
        }
        builder.AppendLine($"particle systems {all} playing {playing} particles {particles}");
        builder.AppendLine("  playing systems particles always_simulate world_collision  owner / effect");
        // Rows are ranked by playing systems and cut to the top 30; the totals line above still
        // covers every system.
        foreach (var line in byOwner.OrderByDescending(p => p.Value[1]).Take(30))
            builder.AppendLine($"  {line.Value[1],7} {line.Value[0],7} {line.Value[2],9} {line.Value[3],15} " +
                               $"{line.Value[4],15}  {line.Key}");
    }

    private static void AppendRenderers(StringBuilder builder)
    {
        var byOwner = new Dictionary<string, int[]>();
        int all = 0;
        int visible = 0;
        int shadows = 0;
        foreach (Renderer renderer in FindObjectsByType<Renderer>(FindObjectsInactive.Exclude))
        {
            // Particle renderers are left out because AppendParticles already counts those
            // effects.
            if (!renderer.enabled || renderer is ParticleSystemRenderer) continue;
            string key = OwnerName(renderer.transform);
            if (!byOwner.TryGetValue(key, out var row)) byOwner[key] = row = new int[3];
            bool isVisible = renderer.isVisible;
            bool isShadow = renderer.shadowCastingMode != ShadowCastingMode.Off;
            row[0]++;
            row[1] += isVisible ? 1 : 0;
            row[2] += isShadow ? 1 : 0;
            all++;
            visible += isVisible ? 1 : 0;
            shadows += isShadow ? 1 : 0;
        }
        builder.AppendLine($"renderers {all} visible {visible} shadow casters {shadows}");
        builder.AppendLine("  count visible shadows  owner");
        // Ranked by renderer count per root, top 25 only; the headline totals include every
        // enabled renderer.
        foreach (var line in byOwner.OrderByDescending(p => p.Value[0]).Take(25))
            builder.AppendLine($"  {line.Value[0],5} {line.Value[1],7} {line.Value[2],7}  {line.Key}");
    }

    private static void AppendPickups(StringBuilder builder)
    {
        PPRHD_ItemPickup[] pickups = FindObjectsByType<PPRHD_ItemPickup>(FindObjectsInactive.Exclude);
        IEnumerable<string> counts = pickups.GroupBy(p => p.PprhdPickupType)
            .OrderByDescending(g => g.Count())
            .Select(g => $"{g.Key} {g.Count()}");
        builder.AppendLine($"pickups {pickups.Length} | {string.Join(" ", counts)}");
    }

    private static void AppendCorpses(StringBuilder builder)
    {
        PPRHD_GoreManager manager = PPRHD_GoreManager.Instance;
        // Holds every gore object the manager currently lists, so each corpse can be checked for
        // whether the manager is tracking it.
        var counted = new HashSet<PPRHD_GoreObject>();
        if (manager)
        {
            foreach (var counter in manager.GoreTypeCounters) counted.UnionWith(counter.GoreObjectList);
            IEnumerable<string> perType = manager.GoreTypeCounters.Select(c =>
                $"{c.GoreObjectType} {c.GoreObjectList.Count}/{c.MaxGoreObjectsAmountSoft}/{c.MaxGoreObjectsAmountHard}");
            builder.AppendLine("gore counters count/soft/hard | " + string.Join(" ", perType));
        }

        var byModel = new Dictionary<string, int[]>();
        int accountedBy = 0;
        foreach (PPRHD_Corpse corpse in PPRHD_Corpse.Active)
        {
            // Destroyed corpses still in Active are skipped by the loop, but the headline count
            // below takes the whole list's Count.
            if (!corpse) continue;
            string key = Clean(corpse.name);
            if (!byModel.TryGetValue(key, out var row)) byModel[key] = row = new int[2];
            bool isCounted = counted.Contains(corpse);
            row[0]++;
            row[1] += isCounted ? 1 : 0;
            accountedBy += isCounted ? 1 : 0;
        }
        builder.AppendLine($"corpses {PPRHD_Corpse.Active.Count} counted by gore manager {accountedBy}");
        foreach (var line in byModel.OrderByDescending(p => p.Value[0]))
            builder.AppendLine($"  {line.Value[0],4} counted {line.Value[1],4}  {line.Key}");
    }

    private static void AppendAwakeBodies(StringBuilder builder)
    {
        var byOwner = new Dictionary<string, (int Count, float LowestY, float FastestSpeed)>();
        int all = 0;
        foreach (Rigidbody body in FindObjectsByType<Rigidbody>(FindObjectsInactive.Exclude))
        {
            // Kinematic and sleeping bodies are skipped because they cost the physics step little;
            // only bodies being simulated are counted.
            if (body.isKinematic || body.IsSleeping()) continue;
            string key = OwnerName(body.transform);
            byOwner.TryGetValue(key, out var entry);
            // The first body of an owner sets LowestY directly, because the default 0 would
            // otherwise hold as a false minimum for owners whose bodies all sit above 0.
            entry.LowestY = entry.Count == 0 ? body.position.y : Mathf.Min(entry.LowestY, body.position.y);
            entry.FastestSpeed = Mathf.Max(entry.FastestSpeed, body.linearVelocity.magnitude);
            entry.Count++;
            // The tuple is a value type, so it must be stored back into the dictionary after each
            // update.
            byOwner[key] = entry;
            all++;
        }
        builder.AppendLine($"awake dynamic bodies {all}");
        builder.AppendLine("  count   min_y max_speed  owner");
        foreach (var line in byOwner.OrderByDescending(p => p.Value.Count).Take(15))
            builder.AppendLine($"  {line.Value.Count,5} {line.Value.LowestY,7:F1} {line.Value.FastestSpeed,9:F1}  {line.Key}");
    }

    private static void AppendDecalsAndLights(StringBuilder builder)
    {
        // Only enabled projectors are counted; the gore decal count below has no enabled check.
        int projectors = FindObjectsByType<DecalProjector>(FindObjectsInactive.Exclude)
            .Count(p => p.enabled);
        int gore = FindObjectsByType<PPRHD_Decal>(FindObjectsInactive.Exclude).Length;
        builder.AppendLine($"decal projectors {projectors} gore decals {gore}");

        int hdLights = FindObjectsByType<HDAdditionalLightData>(FindObjectsInactive.Exclude)
            .Count(l => l.isActiveAndEnabled);
        IEnumerable<string> byKind = FindObjectsByType<Light>(FindObjectsInactive.Exclude)
            .Where(l => l.enabled)
            .GroupBy(l => $"{l.type} {l.bakingOutput.lightmapBakeType} shadows {l.shadows != LightShadows.None}")
            .OrderByDescending(g => g.Count())
            .Select(g => $"{g.Key} {g.Count()}");
        builder.AppendLine($"hd lights {hdLights} baked ones switched off on the last scene load {BakedLightsDisabler.DisabledInLastScene} | " +
                           string.Join(" | ", byKind));
    }

    private static void AppendDOTween(StringBuilder builder)
    {
        // These DOTween log totals are cumulative since DOTweenLogGuard began counting, unlike the
        // windowed numbers in Report.
        builder.AppendLine($"tweens active {DOTween.TotalActiveTweens()} playing {DOTween.TotalPlayingTweens()} " +
                           $"dotween logs {DOTweenLogGuard.Total} muted {DOTweenLogGuard.Suppressed}");
        // Shows the ten most repeated log entries with how many times each appeared.
        foreach (var line in DOTweenLogGuard.Counts.OrderByDescending(p => p.Value).Take(10))
            builder.AppendLine($"  {line.Value,6}  {line.Key}");
    }

    private static string OwnerName(Transform transform)
    {
        return Clean(transform.root.name);
    }

    private static Transform TopSystem(ParticleSystem system)
    {
        Transform top = system.transform;
        // Keeps climbing past parents that have no particle system, so the outermost system
        // ancestor wins even with plain objects between.
        for (Transform parent = top.parent; parent; parent = parent.parent)
            if (parent.TryGetComponent<ParticleSystem>(out _))
                top = parent;
        return top;
    }

    private static string Clean(string name)
    {
        // Strips copy and clone suffixes so instances group under one name; for example
        // "Spark(Clone)" and "Spark" share a row.
        return name.Replace(" (copy)", string.Empty).Replace("(Clone)", string.Empty).Trim();
    }

    public static void Log(string text)
    {
        // Passing the text as the "{0}" argument keeps braces in report text from being read as
        // format items, and NoStacktrace keeps each entry to its text.
        Debug.LogFormat(LogType.Log, LogOption.NoStacktrace, null, "{0}", text);
    }

    /// <summary>
    /// Per-counter state: the recorder, whether its value is a double or a count of samples, and
    /// the sum for the current window.
    /// </summary>
    private class Metric
    {
        public ProfilerRecorder Recorder;
        public bool IsDouble;
        public bool CountSamples;
        public double Sum;
    }
}
