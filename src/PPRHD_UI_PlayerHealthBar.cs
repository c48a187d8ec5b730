/*
 * Drives two health sliders from the health component found on the locomotion singleton. The real
 * bar jumps to the current health ratio every frame, while the fake bar eases after it so recent
 * loss or gain stays visible for a moment.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DALDELOR.Scripts.ToolsEngine;
using TMPro;
using UnityEngine.Serialization;

public class PPRHD_UI_PlayerHealthBar : MonoBehaviour
{
    [FormerlySerializedAs("health_bar_fake")] public Slider healthBarFake;
    [FormerlySerializedAs("health_bar_real")] public Slider healthBarReal;
    public TextMeshProUGUI counter;
    
    PPRHD_Player_Health playerHealth;
    bool isHealthBarUpdating;
    Coroutine updateSlider;

    void Awake()
    {
    }

    void Start()
    {
        playerHealth = Singleton<PPRHD_player_locomotion_rb>.Instance.GetComponent<PPRHD_Player_Health>();
        UpdateSliderValue(playerHealth.HealthAmount);
    }

    // Update is called once per frame
    void Update()
    {
        counter.text = ((int)playerHealth.HealthAmount).ToString() + " صحة";

        healthBarReal.value = playerHealth.HealthAmount / playerHealth.HealthAmountMax;
        // Each frame closes deltaTime × 2 of the remaining gap, about 3.3% at 60 fps, so the
        // trailing bar settles over a few seconds.
        healthBarFake.value = Mathf.Lerp(healthBarFake.value, healthBarReal.value, Time.deltaTime * 2f);
    }

    void HandleOnHealthSet(float amount)
    {
        UpdateSliderValue(amount);
    }

    void HandleOnDamage(float amount)
    {
        UpdateSliderValue(playerHealth.HealthAmount - amount);
    }

    void HandleOnHeal(float amount)
    {
        UpdateSliderValue(playerHealth.HealthAmount + amount);
    }

    void UpdateSliderValue(float value)
    {
        // Converts to a ratio of max, so 75 of 100 gives 0.75; Update recomputes the same ratio
        // every frame from current health.
        float newValue = value / playerHealth.HealthAmountMax;
        healthBarReal.value = newValue;
    }

    IEnumerator UpdateFakeSlider()
    {
        while (healthBarFake.value != healthBarReal.value)
        {
            yield return new WaitForSeconds(0.01f);
        }

        isHealthBarUpdating = false;

    }

}
