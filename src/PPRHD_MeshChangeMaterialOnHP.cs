/*
 * Swaps a renderer's material as an enemy's health falls, checking the thresholds on each
 * OnDamaged event; each list entry fires at most once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PPRHD_MeshChangeMaterialOnHP : MonoBehaviour
{
    public List<mesh_hp_container> materials_list = new List<mesh_hp_container>();

    public PPRHD_AI_Health m_Health;
    float max_health;
    public float current_hp_percent;

    public Renderer _renderer;

    public ParticleSystem blood_shoosh_particles;

    void Start()
    {
        m_Health.OnDamaged.AddListener(ActivateObjectGrphcsStateByHPAmount);
        max_health = m_Health.HealthAmountMax;
        // max_health is read only here, so later changes to the maximum never reach the percent
        // math.
        current_hp_percent = (m_Health.HealthAmount / max_health) * 100;
    }

    public void ActivateObjectGrphcsStateByHPAmount(PPRHD_Damage pprhdDamage)
    {
        float current_hp = m_Health.HealthAmount;
        current_hp_percent = (current_hp / max_health) * 100;

        // Entries are checked in list order, so when one hit crosses several thresholds the last
        // matching entry's material stays: at 25% with entries at 50 then 30, the 30 entry wins.
        for (int i = 0; i < materials_list.Count; i++)
        {
            if (current_hp_percent <= materials_list[i].hp_percent_to_activate && !materials_list[i].activated)
            {
                _renderer.material = materials_list[i].Material;
                materials_list[i].activated = true;

                // The tint goes onto the newly assigned material, because the swap replaces the
                // previous material together with its color.
                if (m_Health.tintHack != Color.white)
                {
                    _renderer.material.color = m_Health.tintHack;
                }
            }
        }
    }
}

[Serializable]
public class mesh_hp_container
{
    public Material Material;
    public float hp_percent_to_activate;
    public bool activated;
}
