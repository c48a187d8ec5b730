// Stand-in for Cysharp.Threading.Tasks.Triggers.AsyncDestroyTrigger (UniTask): a token canceled when its GameObject is destroyed.
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks.Internal;
using UnityEngine;

namespace Cysharp.Threading.Tasks.Triggers
{
    /// <summary>
    /// Cancels its token in OnDestroy. A trigger destroyed without OnDestroy (an object never activated) is caught
    /// by a check on each engine update.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class AsyncDestroyTrigger : MonoBehaviour
    {
        private static readonly List<AsyncDestroyTrigger> Watched = new List<AsyncDestroyTrigger>();

        static AsyncDestroyTrigger()
        {
            EngineEpoch.OnReset(Watched.Clear);
        }

        [NonSerialized] private CancellationTokenSource _cancellationTokenSource;
        [NonSerialized] private bool _called;

        public CancellationToken CancellationToken
        {
            get
            {
                if (_cancellationTokenSource == null)
                {
                    _cancellationTokenSource = new CancellationTokenSource();
                    if (_called || this == null)
                    {
                        _cancellationTokenSource.Cancel();
                    }
                    else
                    {
                        EngineEpoch.Check();
                        Watched.Add(this);
                        Engine.OnUpdate -= CheckDestroyed;
                        Engine.OnUpdate += CheckDestroyed;
                    }
                }
                return _cancellationTokenSource.Token;
            }
        }

        private void OnDestroy()
        {
            if (_called)
                return;
            _called = true;
            Watched.Remove(this);
            // UniTask also disposes the source right after canceling it; this stub only cancels,
            // so the source stays undisposed.
            _cancellationTokenSource?.Cancel();
        }

        private static void CheckDestroyed()
        {
            foreach (var trigger in Watched.ToArray())
            {
                if (trigger == null)
                    trigger.OnDestroy();
            }
            if (Watched.Count == 0)
                Engine.OnUpdate -= CheckDestroyed;
        }
    }
}
