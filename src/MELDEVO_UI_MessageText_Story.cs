/*
 * A story variant of the message text. It can shake the text, sets the text through GlyphHelper,
 * holds it for the given seconds, then fades it out. The (string, float) overloads are new methods
 * beside the base ones, not overrides. prev_coroutine is shared, so either path cancels a running
 * message from the other.
 */
using System.Collections;
using Controls.UI;
using UnityEngine;
using Localization;
using DG.Tweening;

public class MELDEVO_UI_MessageText_Story : MELDEVO_UI_MessageText
{
    private Tween shakeTween;

    public void DrawMessageStory(string text, bool shakeText = false, float time = 1)
    {
        // The previous shake is killed so shakes do not stack. The new one lasts 2 s with strength
        // 10 on x and y.
        if (shakeTween != null) shakeTween.Kill();
        if (shakeText) shakeTween = transform.DOShakePosition(2, new Vector3(10, 10, 0), 30, 90, false);

        DrawMessage(text, time);
    }

    public void DrawMessage(string text, float time)
    {
        if (prev_coroutine != null) StopCoroutine(prev_coroutine);
        prev_coroutine = StartCoroutine(draw_message_coroutine(text, time));
    }

    public IEnumerator draw_message_coroutine(string text, float time)
    {
        // The "secret_revealed" key gets its own sound; every other key plays the normal text
        // sound.
        if (text == "secret_revealed")
            GameSounds.Instance.PlayOneShot("event:/SFX/UI/SecretAppearSomewhere", Vector3.zero);
        else
            GameSounds.Instance.PlayOneShot("event:/SFX/UI/TextAppear", Vector3.zero);
        // The text is set through the GlyphHelper on the same object instead of assigning .text
        // directly.
        _textMeshProUGUI.GetComponent<GlyphHelper>().SetText(LocalizationService.Localized(text));

        _textMeshProUGUI.alpha = 1f;

        // WaitForSeconds uses scaled time, so the hold pauses while timeScale is 0.
        yield return new WaitForSeconds(time);
        // The counter starts at 2.5 and drops by 0.01 per step, giving 250 steps. Only the last
        // 100 steps bring alpha from 1 down to 0. Each step waits at least 0.01 s, so the whole
        // run lasts at least 2.5 s.
        float alpha_timer = _textMeshProUGUI.alpha + 1.5f;
        while (alpha_timer > 0f)
        {
            yield return new WaitForSeconds(0.01f);
            alpha_timer += -0.01f;
            _textMeshProUGUI.alpha = alpha_timer;
        }
    }
}
