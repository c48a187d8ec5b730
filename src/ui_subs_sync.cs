/*
 * Shows subtitle lines on its own TMP_Text. show_text sets the text, fades it in, optionally
 * shakes it, and fades it out after time_to_show, while hide_text punches and fades it out at
 * once.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityTimer;

public class ui_subs_sync : MonoBehaviour
{
    TMP_Text text_component;
    Timer hide_timer;

    void Awake()
    {
        text_component = GetComponent<TMP_Text>();

        text_component.alpha = 0;
    }

    public void show_text(string text, float time_to_show, bool shake_bool)
    {
        text_component.DOFade(1f, 0.5f);
        GetComponent<TMP_Text>().text = text;

        if (shake_bool)
        {
            text_component.transform.DOShakePosition(
                duration: time_to_show,
                strength: 10f,
                vibrato: 25,
                randomness: 90f,
                snapping: false,
                fadeOut: true
            );
        }

        // Each new line cancels the previous hide timer, so back-to-back subtitles stay visible
        // for the latest line's full time.
        Timer.Cancel(hide_timer);
        hide_timer = Timer.Register(time_to_show, () =>
        {
            text_component.DOFade(0f, 0.5f);
        }, autoDestroyOwner: this);
    }

    public void hide_text()
    {
        text_component.transform.DOPunchPosition(Vector3.one*10f, 1f, 10, 0f);
        text_component.DOFade(0f, 0.5f);
    }

}
