// Stand-in for UniRx.Triggers.ObservableDestroyTrigger (UniRx): disposes what was added to a GameObject when it is destroyed.
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks.Internal;
using UnityEngine;

namespace UniRx.Triggers
{
    /// <summary>
    /// Disposes its items in OnDestroy. A trigger destroyed without OnDestroy (an object never activated) is
    /// caught by a check on each engine update.
    /// </summary>
    [DisallowMultipleComponent]
    public class ObservableDestroyTrigger : MonoBehaviour
    {
        private static readonly List<ObservableDestroyTrigger> Watched = new List<ObservableDestroyTrigger>();

        static ObservableDestroyTrigger()
        {
            EngineEpoch.OnReset(Watched.Clear);
        }

        [NonSerialized] private CompositeDisposable _disposablesOnDestroy;
        [NonSerialized] private bool _calledOnDestroy;

        public void AddDisposableOnDestroy(IDisposable disposable)
        {
            if (_calledOnDestroy || this == null)
            {
                disposable.Dispose();
                return;
            }
            if (_disposablesOnDestroy == null)
            {
                _disposablesOnDestroy = new CompositeDisposable();
                EngineEpoch.Check();
                Watched.Add(this);
                Engine.OnUpdate -= CheckDestroyed;
                Engine.OnUpdate += CheckDestroyed;
            }
            _disposablesOnDestroy.Add(disposable);
        }

        private void OnDestroy()
        {
            if (_calledOnDestroy)
                return;
            _calledOnDestroy = true;
            Watched.Remove(this);
            _disposablesOnDestroy?.Dispose();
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
