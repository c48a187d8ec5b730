/*
 * Tints an image from a gradient by the slider's normalised value, and optionally writes "value
 * /max" text and sets a container's alpha.
 */
using DALDELOR.Scripts.ToolsEngine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PPRHD_UI_SliderChangeColorOnValue : MonoBehaviour
{
    public Gradient gradient;
    public Slider slider_value;
    public Image ui_image_to_change_color;
    public TMP_Text counter;
    public CanvasGroup blinkingContainer;

    private void Update()
    {
        ui_image_to_change_color.color = gradient.Evaluate(slider_value.normalizedValue);

        if (counter)
        {
            counter.text = ((int)slider_value.value).ToString() + " /" + slider_value.maxValue.ToString();
        }
        if (blinkingContainer)
        {
            // At or below half the player's health the container is fully shown; otherwise its
            // alpha follows the slider, so 0.75 normalised gives 0.5 and 1 gives 1.
            if (PPRHD_player_locomotion_rb.Instance.Health.HealthAmount <=
                PPRHD_player_locomotion_rb.Instance.Health.HealthAmountMax / 2)
                blinkingContainer.alpha = 1;
            else
            {
                blinkingContainer.alpha = (slider_value.normalizedValue - 0.5f) * 2;
            }
        }

    }
}
