/*
 * Gives a hit reaction to a set of renderers. flash sets a "flash_amount" float on all their
 * materials for a short time. ChangeScaleOnHit sets a scale that a coroutine, started in Start,
 * keeps easing back to one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PPRHD_MeshFlasherOnDamage : MonoBehaviour
{
    public List<Renderer> renderers_to_flash = new List<Renderer>();
    private List<Material> all_materials_to_flash = new List<Material>();
    public PPRHD_AI_Health health_component;
    public Vector3 ScaleOnHit = new Vector3(1.25f, 0.75f, 1);

    void Start()
    {
        StartCoroutine(scaleUpdate());
    }

    public void ChangeScaleOnHit(Vector3 newScale)
    {
        transform.localScale = newScale;
    }

    public void flash()
    {
        foreach(Renderer _renderer in renderers_to_flash)
        {
            glow(_renderer, 0.02f, 0.5f);
        }
    }

    public void glow(Renderer _renderer, float time, float amount)
    {
        StartCoroutine(glow_coroutine(_renderer, time, amount));
    }

    private IEnumerator glow_coroutine(Renderer _renderer, float time, float amount)
    {
        // Renderer.materials returns this renderer's own material instances, so only this renderer
        // flashes.
        Material[] materials = _renderer.materials;

        foreach (Material material in materials)
        {
            material.SetFloat("flash_amount", amount);
        }

        // The loop steps 0.01 s per wait until it passes time, so 0.02 takes about three waits.
        // Each WaitForSeconds lasts at least one frame.
        for(float time_elapsed = 0f; time_elapsed <= time; time_elapsed += 0.01f)
        {
            yield return new WaitForSeconds(0.01f);
        }

        foreach (Material material in materials)
        {
            material.SetFloat("flash_amount", 0f);
        }
    }

    private IEnumerator scaleUpdate()
    {
        while (true)
        {
            // Each 0.01 s wait moves 25 × deltaTime of the way back to one, so a squash fades
            // within a few frames.
            transform.localScale = Vector3.Slerp(transform.localScale, Vector3.one, Time.deltaTime * 25);
            yield return new WaitForSeconds(0.01f);
        }
    }

    private void OnDisable()
    {
    }
}
