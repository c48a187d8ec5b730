/*
 * Shows a localized message at full alpha and fades it out over 3 seconds, or 1 second when fast,
 * on unscaled time. Each new message stops the previous coroutine, so only the latest one fades.
 * The fields and methods are protected or virtual for subclasses.
 */
using System.Collections;
using Controls.UI;
using TMPro;
using UnityEngine;

public class MELDEVO_UI_MessageText : MonoBehaviour
{
    protected TextMeshProUGUI _textMeshProUGUI;

    int counter = 0;
    protected Coroutine prev_coroutine;

    private void Awake()
    {
        _textMeshProUGUI = GetComponent<TextMeshProUGUI>();
        // The text stays invisible until the first message.
        _textMeshProUGUI.alpha = 0f;
    }

    public virtual void DrawMessage(string text, bool secret, bool sound, bool fast)
    {
        if (prev_coroutine != null) StopCoroutine(prev_coroutine);
        prev_coroutine = StartCoroutine(draw_message_coroutine(text, secret, sound, fast));
    }

    public virtual IEnumerator draw_message_coroutine(string text, bool secret, bool sound, bool fast)
    {
        if (sound) GameSounds.Instance.PlayOneShot("event:/SFX/UI/TextAppear", Vector3.zero);
        // text is a localization key; the localized string is what is displayed.
        _textMeshProUGUI.text = Localization.LocalizationService.Localized(text);
        _textMeshProUGUI.alpha = 1f;

        float duration = 3f;
        if (fast) { duration = 1f; }

        float timer = 0f;
        // Unscaled time keeps the fade running while the game is paused. With a duration of 3,
        // alpha is 0.5 after 1.5 s.
        while (timer < duration)
        {
            timer += Time.unscaledDeltaTime;
            float t = Mathf.Lerp(1f, 0f, timer / duration);
            _textMeshProUGUI.alpha = t;
            yield return null;
        }
        _textMeshProUGUI.alpha = 0f;
    }
}
