// Stand-in support shared by the flow libraries (UniRx, UniTask, DOTween, UnityTimer): noticing Engine.Reset.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cysharp.Threading.Tasks.Internal
{
    /// <summary>
    /// Engine.Reset clears the frame-loop hooks and sets the clock back. The libraries call Check when they queue
    /// work; when the frame count went back, the pending work of the run before is dropped.
    /// </summary>
    internal static class EngineEpoch
    {
        private static readonly List<Action> ResetActions = new List<Action>();
        private static int _lastFrame;

        public static void OnReset(Action action)
        {
            lock (ResetActions)
                ResetActions.Add(action);
        }

        public static void Check()
        {
            int frame = Time.frameCount;
            if (frame >= _lastFrame)
            {
                _lastFrame = frame;
                return;
            }
            _lastFrame = frame;
            Action[] actions;
            lock (ResetActions)
                actions = ResetActions.ToArray();
            foreach (var action in actions)
                action();
        }
    }
}
