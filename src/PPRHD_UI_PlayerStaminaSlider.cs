/*
 * Shows stamina as a 0–100 slider read from the stamina controller singleton every frame. Near
 * full, it fades the slider out, shows a restore message and plays a ready sound once per refill.
 */
using System.Collections;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityEngine.UI;

public class PPRHD_UI_PlayerStaminaSlider : MonoBehaviour
{
    public Slider slider;
    public CanvasGroup message_to_restore;
    public CanvasGroup sliderFade;
    PPRHD_PlayerStaminaController _playerStaminaController;
    bool _staminaRecharged = true;

    void Start()
    {
        _playerStaminaController = Singleton<PPRHD_PlayerStaminaController>.Instance;
        // Both fields are taken from components here, replacing anything assigned in the
        // inspector; the slider's object must carry a CanvasGroup.
        slider = GetComponent<Slider>();
        sliderFade = slider.GetComponent<CanvasGroup>();
        slider.value = _playerStaminaController.StaminaCurrent.Value;
        slider.maxValue = 100;
    }

    void FixedUpdate()
    {
        // 99 counts as full, so the bar hides without needing an exact 100.
        if (slider.value >= 99)
        {
            message_to_restore.alpha = 0.9f;
            // Inside FixedUpdate, Time.deltaTime returns the fixed step, so at 0.02 s each step
            // closes 20% of the gap.
            sliderFade.alpha = Mathf.Lerp(sliderFade.alpha, 0, Time.deltaTime * 10);
            // _staminaRecharged starts true, so a full bar at start plays no sound; any drop below
            // 99 re-arms it.
            if (!_staminaRecharged)
            {
                _staminaRecharged = true;
                GameSounds.Instance.PlayOneShot("event:/SFX/Player/StaminaReady", default(Vector3), false);
            }
            
                
        }
        else
        {
            _staminaRecharged = false;
            sliderFade.alpha = Mathf.Lerp(sliderFade.alpha, 1, Time.deltaTime * 10);
            message_to_restore.alpha = 0;
        }
    }

    // Update is called once per frame
    void Update()
    {
        slider.value = _playerStaminaController.GetCurrentStaminaPercent(false);
    }

    private IEnumerator slider_updater()
    {
        while(true)
        {
            if (slider.value < _playerStaminaController.GetCurrentStaminaPercent(false))
                slider.value += 0.1f;
            else
                slider.value = _playerStaminaController.GetCurrentStaminaPercent(false);
            yield return new WaitForSeconds(0.01f);
        }
    }
}
