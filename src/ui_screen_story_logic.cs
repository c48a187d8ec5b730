/*
 * Controls a story screen. A CanvasGroup fades or snaps the whole screen in and out, while a child
 * TMP_Text is faded in, optionally shaken, and faded out after a given time. Both start
 * transparent in Awake.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityTimer;

public class ui_screen_story_logic : MonoBehaviour
{
    TMP_Text text_component;
    CanvasGroup canvas_group;
    Timer hide_timer;

    void Awake()
    {
        text_component = GetComponentInChildren<TMP_Text>();
        text_component.alpha = 0;

        canvas_group = GetComponent<CanvasGroup>();
        canvas_group.alpha = 0;
    }


    public void hide_text()
    {
        text_component.transform.DOPunchPosition(Vector3.one*10f, 1f, 10, 0f);
        text_component.DOFade(0f, 0.5f);
    }

    #region Text

    public void show_story_fade_in(float time_to_fade_IN)
    {
        canvas_group.DOFade(1f, time_to_fade_IN);
    }

    public void show_story_instant()
    {
        canvas_group.alpha = 1f;

    }

    public void hide_story_fade_out(float time_to_fade_OUT)
    {
        canvas_group.DOFade(0f, time_to_fade_OUT);      
    }

    public void hide_story_instant()
    {
        canvas_group.alpha = 0f;
    }




    public void show_story_text(float time_to_show, bool shake_bool)
    {
        text_component.DOFade(1f, 0.5f);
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

        // Cancelling the previous timer stops an older call from hiding the text early, so a newer
        // call gets its full time. autoDestroyOwner ties the timer to this component.
        Timer.Cancel(hide_timer);
        hide_timer = Timer.Register(time_to_show, () =>
        {
            text_component.DOFade(0f, 0.5f);
        }, autoDestroyOwner: this);
    }

    #endregion
}
