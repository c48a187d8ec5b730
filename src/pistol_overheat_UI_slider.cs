/*
 * Flashes the overheat slider's fill between its own colour and white once the value reaches 95,
 * and restores the original colour when it drops below 1. The done_once flag adds hysteresis:
 * between 1 and 95 the current state holds, so the looping tween starts only once per heat cycle.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class pistol_overheat_UI_slider : MonoBehaviour
{
    public Slider slider;
    public Image slider_fill;
    Color slider_fill_initial_color;

    /// <summary>
    /// True while the flash tween is running.
    /// </summary>
    bool done_once = false;



    void Awake()
    {
        slider = GetComponent<Slider>();
        // The original fill colour is captured here, so slider_fill must be assigned in the
        // inspector before Awake.
        slider_fill_initial_color = slider_fill.color;

        // The check runs on every value change rather than every frame.
        slider.onValueChanged.AddListener((a) => flashing_logic());
    }


    void flashing_logic()
    {

        if (slider.value >= 95 && !done_once)
        {
            // An endless Yoyo loop, white and back every 0.05 s, until DOKill stops it.
            slider_fill.DOColor(Color.white, 0.05f).SetLoops(-1, LoopType.Yoyo);
            done_once = true;
        }

        if (slider.value < 1 && done_once)
        {
            // Killing the tween can leave the fill mid-flash, so the stored colour is set back
            // explicitly. Example: 96 starts the flash, 50 keeps it going, 0.5 stops it.
            slider_fill.DOKill();
            slider_fill.color = slider_fill_initial_color;
            done_once = false;
        }



    }
}
