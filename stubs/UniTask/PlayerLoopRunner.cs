// Stand-in for UniTask's player-loop plumbing (Cysharp.Threading.Tasks): timings and the frame-loop runner of waits.
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks.Internal;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming
    {
        Update = 8,
        EndOfFrame = 16
    }

    public enum DelayType
    {
        DeltaTime = 0,
        UnscaledDeltaTime = 1,
        Realtime = 2
    }

    /// <summary>A pending wait, asked once per pass of its timing; false means finished.</summary>
    internal interface IPlayerLoopItem
    {
        bool MoveNext();
    }

    /// <summary>
    /// Runs waits on Engine.OnUpdate (PlayerLoopTiming.Update) and Engine.OnEndOfFrame (EndOfFrame). An item added
    /// during a pass is first asked in the next pass of its timing.
    /// </summary>
    internal static class PlayerLoopRunner
    {
        private static readonly List<IPlayerLoopItem> UpdateItems = new List<IPlayerLoopItem>();
        private static readonly List<IPlayerLoopItem> EndOfFrameItems = new List<IPlayerLoopItem>();
        private static int _mainThreadId;

        static PlayerLoopRunner()
        {
            EngineEpoch.OnReset(() =>
            {
                lock (UpdateItems)
                    UpdateItems.Clear();
                lock (EndOfFrameItems)
                    EndOfFrameItems.Clear();
            });
        }

        public static bool IsMainThread
        {
            get
            {
                if (_mainThreadId == 0)
                    _mainThreadId = Thread.CurrentThread.ManagedThreadId;
                return _mainThreadId == Thread.CurrentThread.ManagedThreadId;
            }
        }

        public static void AddAction(PlayerLoopTiming timing, IPlayerLoopItem item)
        {
            EngineEpoch.Check();
            if (timing == PlayerLoopTiming.EndOfFrame)
            {
                lock (EndOfFrameItems)
                    EndOfFrameItems.Add(item);
                // Removing first keeps one subscription, and renews it after Engine.Reset cleared the hooks.
                Engine.OnEndOfFrame -= RunEndOfFrame;
                Engine.OnEndOfFrame += RunEndOfFrame;
            }
            else
            {
                lock (UpdateItems)
                    UpdateItems.Add(item);
                Engine.OnUpdate -= RunUpdate;
                Engine.OnUpdate += RunUpdate;
            }
        }

        private static void RunUpdate() => Run(UpdateItems);

        private static void RunEndOfFrame() => Run(EndOfFrameItems);

        private static void Run(List<IPlayerLoopItem> items)
        {
            _mainThreadId = Thread.CurrentThread.ManagedThreadId;
            IPlayerLoopItem[] snapshot;
            lock (items)
            {
                snapshot = items.ToArray();
                items.Clear();
            }
            List<IPlayerLoopItem> keep = null;
            foreach (var item in snapshot)
            {
                bool goOn;
                try
                {
                    goOn = item.MoveNext();
                }
                catch (Exception e)
                {
                    goOn = false;
                    Debug.LogException(e);
                }
                if (goOn)
                    (keep ??= new List<IPlayerLoopItem>()).Add(item);
            }
            if (keep != null)
            {
                lock (items)
                    items.InsertRange(0, keep);
            }
        }
    }

    internal static class UniTaskScheduler
    {
        /// <summary>Logs an error nobody awaits; cancellation is not an error.</summary>
        public static void PublishUnobservedTaskException(Exception exception)
        {
            if (exception is OperationCanceledException)
                return;
            Debug.LogException(exception);
        }
    }
}
