// Stand-in for UniTask's cancellation extensions (Cysharp.Threading.Tasks.UniTaskCancellationExtensions).
using System.Threading;
using Cysharp.Threading.Tasks.Triggers;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskCancellationExtensions
    {
        /// <summary>A token canceled when the GameObject is destroyed; already canceled if it is.</summary>
        public static CancellationToken GetCancellationTokenOnDestroy(this GameObject gameObject)
        {
            if (gameObject == null)
                return new CancellationToken(true);
            var trigger = gameObject.GetComponent<AsyncDestroyTrigger>();
            if (trigger == null)
                trigger = gameObject.AddComponent<AsyncDestroyTrigger>();
            return trigger.CancellationToken;
        }

        public static CancellationToken GetCancellationTokenOnDestroy(this Component component)
        {
            if (component == null)
                return new CancellationToken(true);
            return component.gameObject.GetCancellationTokenOnDestroy();
        }
    }
}
