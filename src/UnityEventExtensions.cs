/*
 * Turns the next invocation of a UnityEvent into an awaitable UniTask by adding a listener that
 * completes a completion source.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine.Events;

public static class UnityEventExtensions
{
    public static UniTask ToUniTask(this UnityEvent unityEvent, CancellationToken cancellationToken = default)
    {
        var tcs = new UniTaskCompletionSource();
        UnityAction cb = null; cb = () => tcs.TrySetResult();
        unityEvent.AddListener(cb);
        return WaitForCompletion(tcs, unityEvent, cb, cancellationToken);
    }

    static async UniTask WaitForCompletion(UniTaskCompletionSource tcs, UnityEvent evt, UnityAction cb, CancellationToken ct)
    {
        // The finally block removes the listener whether the event fired or the token cancelled
        // the wait, so later invocations no longer reach it.
        try { await tcs.Task.AttachExternalCancellation(ct); }
        finally { evt.RemoveListener(cb); } // safe removal
    }
}
