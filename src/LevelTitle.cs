/*
 * Plays the level title as a typewriter animation on a singleton text object. ShowTitle loads the
 * text and starts a fire-and-forget async sequence. The sequence waits, types the title in, holds
 * it, erases it and finally switches the title off. All its waits use unscaled time and end when
 * this component is destroyed.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Extensions;
using Febucci.UI;
using DALDELOR.Scripts.ToolsEngine;
using TMPro;
using UnityEngine;
using Zenject;

public class LevelTitle : Singleton<LevelTitle>
{
    [Inject] private Saves.ILevelProgress _levelProgress;
    private TextMeshProUGUI _levelTitle;

    private TextAnimator_TMP _textAnimatorPlayer;
    private Febucci.UI.Core.TypewriterCore _typewriter;

    protected override void OnAwake()
    {
        // The TextMeshPro, the animator and the typewriter must all sit on this same GameObject.
        _levelTitle = GetComponent<TextMeshProUGUI>();
        _textAnimatorPlayer = GetComponent<TextAnimator_TMP>();
        _typewriter = GetComponent<Febucci.UI.Core.TypewriterCore>();

        // Emptied on awake so nothing shows before ShowTitle is called.
        _textAnimatorPlayer.SetTextToSource("");
        base.OnAwake();
    }

    public void ShowTitle(bool instant = false, string title = "", bool sound = true)
    {
        var textToDisplay = title;
        _textAnimatorPlayer.SetText(textToDisplay, true);

        // No external token is passed here, so only destroying this object can cancel the
        // sequence.
        OnShowTitleTriggered(instant, sound: sound).Forget();
    }

    private async UniTask OnShowTitleTriggered(bool instant, CancellationToken externalToken = default, bool sound = true)
    {
        var destroyToken = this.GetCancellationTokenOnDestroy();
        // A linked source is made only when a caller's token can really be cancelled; otherwise
        // the destroy token is used directly and nothing needs disposing.
        var linkedCts = externalToken.CanBeCanceled 
            ? CancellationTokenSource.CreateLinkedTokenSource(destroyToken, externalToken) 
            : null;
        var ct = linkedCts?.Token ?? destroyToken;

        try
        {
            if (!instant)
                await UniTask.WaitForSeconds(2.2f, ignoreTimeScale: true, cancellationToken: ct);
            
            // Checked again after the wait, because the object may have been destroyed meanwhile.
            if (ct.IsCancellationRequested || _typewriter == null) return;
            
            _typewriter.StartShowingText();
            
            if (sound) GameSounds.Instance?.PlayOneShot("event:/SFX/Level/LevelStatus/LevelStart");
            await _typewriter.onTextShowed.ToUniTask(ct);
            await UniTask.WaitForSeconds(2.2f, ignoreTimeScale: true, cancellationToken: ct);
            
            if (ct.IsCancellationRequested || _typewriter == null) return;
            
            _typewriter.StartDisappearingText();
            await _typewriter.onTextDisappeared.ToUniTask(ct);

            await UniTask.WaitForSeconds(1.0f, ignoreTimeScale: true, cancellationToken: ct);
            
            if (!ct.IsCancellationRequested && _levelTitle != null)
            {
                _levelTitle.SetActive(false);
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation ends the sequence quietly and leaves the title as it was.
            return;
        }
        finally
        {
            // Runs on every exit path and disposes the linked source only when one was made.
            linkedCts?.Dispose();
        }
    }
}
