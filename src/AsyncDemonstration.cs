/*
 * Runs a one-shot async sequence on start: waits one second, waits for _someValue to change, waits
 * for Escape or Return, and on Return tweens the object to Vector3.up and deactivates it. Every
 * wait uses _cts, which OnDestroy cancels, so destroying the object ends whichever step is
 * pending.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using TimeSpan = System.TimeSpan;

public class AsyncDemonstration : MonoBehaviour
{
    int _someValue = 0;
    CancellationTokenSource _cts;
    private async void Start()
    {
        _cts = new CancellationTokenSource();

        try
        {
            // Cancellation shows up here as an OperationCanceledException, which the empty catch
            // below swallows.
            await UniTask.Delay(TimeSpan.FromSeconds(1.0f), cancellationToken: _cts.Token);
            await UniTask.WaitUntilValueChanged(this, x => x._someValue, cancellationToken: _cts.Token);

            var pressedButton = await GetPressedButton();

            if (pressedButton == KeyCode.Escape)
            {

            }
            else
            {
                await this.transform.DOMove(Vector3.up, 0.5f).AsyncWaitForCompletion();
                gameObject.SetActive(false);
            }
        }
        catch (Exception)
        {
        }
    }

    private void SomeOtherMethod()
    {
        SomeMethodAsync().Forget();
    }

    private async UniTask SomeMethodAsync()
    {
        // SuppressCancellationThrow returns cancellation as a result instead of throwing, and the
        // check below then skips the log. This needs Start to have created _cts.
        await UniTask.Delay(TimeSpan.FromMilliseconds(1000), cancellationToken: _cts.Token).SuppressCancellationThrow();

        if (!_cts.IsCancellationRequested)
        {
            Debug.Log("Poop");
        }
    }

    private async UniTask<KeyCode> GetPressedButton()
    {
        while (true)
        {
            // Escape is checked first, so it wins when both keys go down in the same frame.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                return KeyCode.Escape;
            }
            else if (Input.GetKeyDown(KeyCode.Return))
            {
                return KeyCode.Return;
            }

            await UniTask.Yield(PlayerLoopTiming.Update, _cts.Token);
        }
    }

    private void OnDestroy()
    {
        _cts?.Cancel();
    }
}
