/*
 * Declares Unity ProfilerMarker objects that time separate stages of saving, from the whole pass
 * down to JSON conversion, cloud push, screenshots and minimap pixels. The fixed markers are built
 * once in the static initializer and shared by every caller. Target adds markers per savable type
 * on demand and caches them, so profiling can tell the cost of each component type apart.
 */
using System;
using System.Collections.Generic;
using Unity.Profiling;

namespace Saves
{
    public static class SaveProfilerMarkers
    {
        /// <summary>
        /// Callers open a timed scope with Auto() inside a using statement, as ToBeSaved does with
        /// TargetJson; the scope ends when the using variable leaves scope.
        /// </summary>
        public static readonly ProfilerMarker Total = new("MELDEVO.Save.Total");
        public static readonly ProfilerMarker GameProgress = new("MELDEVO.Save.GameProgress");
        public static readonly ProfilerMarker OnSaveCallbacks = new("MELDEVO.Save.OnSaveCallbacks");
        public static readonly ProfilerMarker Character = new("MELDEVO.Save.Character");
        public static readonly ProfilerMarker LevelTargets = new("MELDEVO.Save.LevelTargets");
        public static readonly ProfilerMarker GlobalStats = new("MELDEVO.Save.GlobalStats");
        public static readonly ProfilerMarker Music = new("MELDEVO.Save.Music");
        public static readonly ProfilerMarker LevelStates = new("MELDEVO.Save.LevelStates");
        public static readonly ProfilerMarker Player = new("MELDEVO.Save.Player");
        public static readonly ProfilerMarker Targets = new("MELDEVO.Save.Targets");
        public static readonly ProfilerMarker TargetJson = new("MELDEVO.Save.TargetJson");
        public static readonly ProfilerMarker CopyLevel = new("MELDEVO.Save.CopyLevel");
        public static readonly ProfilerMarker NewSavedGame = new("MELDEVO.Save.NewSavedGame");
        public static readonly ProfilerMarker DeleteOldSave = new("MELDEVO.Save.DeleteOldSave");
        public static readonly ProfilerMarker DeleteFiles = new("MELDEVO.Save.DeleteFiles");
        public static readonly ProfilerMarker OnSaveEvent = new("MELDEVO.Save.OnSaveEvent");
        public static readonly ProfilerMarker DeferredWrite = new("MELDEVO.Save.DeferredWrite");
        public static readonly ProfilerMarker ProfileState = new("MELDEVO.Save.ProfileState");
        public static readonly ProfilerMarker ToJson = new("MELDEVO.Save.ToJson");
        public static readonly ProfilerMarker GetBytes = new("MELDEVO.Save.GetBytes");
        public static readonly ProfilerMarker SteamPush = new("MELDEVO.Save.SteamPush");
        public static readonly ProfilerMarker SteamDelete = new("MELDEVO.Save.SteamDelete");
        public static readonly ProfilerMarker ScreenshotRender = new("MELDEVO.Save.ScreenshotRender");
        public static readonly ProfilerMarker ScreenshotTexture = new("MELDEVO.Save.ScreenshotTexture");
        public static readonly ProfilerMarker MinimapPixels = new("MELDEVO.Save.MinimapPixels");
        public static readonly ProfilerMarker JitWarmup = new("MELDEVO.Save.JitWarmup");

        /// <summary>
        /// Keyed by Type, so each savable type gets exactly one marker for the lifetime of the
        /// domain.
        /// </summary>
        private static readonly Dictionary<Type, ProfilerMarker> _targetMarkers = new();

        /// <summary>
        /// Example: the first call with typeof(SimpleSavable) creates and stores
        /// "MELDEVO.Save.Target.SimpleSavable", and later calls return that cached marker.
        /// Type.Name has no namespace, so two types with the same short name in different
        /// namespaces get separate markers that show the same name.
        /// </summary>
        public static ProfilerMarker Target(Type savableType)
        {
            if (!_targetMarkers.TryGetValue(savableType, out var marker))
            {
                marker = new ProfilerMarker("MELDEVO.Save.Target." + savableType.Name);
                _targetMarkers.Add(savableType, marker);
            }

            return marker;
        }
    }
}
