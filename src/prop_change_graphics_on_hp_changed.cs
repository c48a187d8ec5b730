/*
 * Picks one of three textures from the health percentage and writes it into a material slot: on a
 * single skinned renderer, on each renderer slot in a list, or on both. Start hooks OnDamaged and
 * then calls the update once with zero damage to set the starting texture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Localization;
using UnityEngine;
using UnityEngine.UI;

public class prop_change_graphics_on_hp_changed : MonoBehaviour
{
    [Header("Materials")] public Texture highHealthMaterial;
    public Texture midHealthMaterial;
    public Texture lowHealthMaterial;

    public PPRHD_Health_Base m_Health;

    public SkinnedMeshRenderer meshRenderer;
    public int materialSlotToChange;

    // Multi-renderer support
    [Serializable]
    public class RendererSlot
    {
        public Renderer renderer;
        public int materialSlot;
    }

    public List<RendererSlot> meshRenderers = new List<RendererSlot>();

    void Start()
    {
        if (m_Health)
            m_Health.OnDamaged.AddListener(UpdateMaterial);

        UpdateMaterial(new PPRHD_Damage(0));
    }

    /// <summary>
    /// Copies the current texture of the chosen slot into the high-health field. It prefers the
    /// single renderer, then the first list entry with a renderer, and reads shared materials, so
    /// no instance is made.
    /// </summary>
    public void GetTexture()
    {
        if (meshRenderer)
        {
            highHealthMaterial =
                meshRenderer.sharedMaterials[materialSlotToChange].mainTexture;
            return;
        }

        var first = meshRenderers.FirstOrDefault(e => e != null && e.renderer != null);
        if (first != null)
            highHealthMaterial = first.renderer.sharedMaterials[first.materialSlot].mainTexture;
    }

    // ==========================
    // Applies the appropriate texture
    // ==========================
    public void UpdateMaterial(PPRHD_Damage pprhdDamage)
    {
        if (m_Health == null)
            return;

        // Subtracts the incoming damage first: 100 of 100 health hit for 40 gives 60%, which picks
        // the mid texture.
        float healthPercent =
            ((m_Health.HealthAmount - pprhdDamage.DamageAmount) / m_Health.HealthAmountMax) * 100f;

        Texture texture = null;

        // Above 70 is high, above 35 is mid and the rest is low, so exactly 70 is mid and exactly
        // 35 is low.
        if (healthPercent > 70f)
        {
            if (highHealthMaterial) texture = highHealthMaterial;
        }
        else if (healthPercent > 35f)
        {
            if (midHealthMaterial) texture = midHealthMaterial;
        }
        else
        {
            if (lowHealthMaterial) texture = lowHealthMaterial;
        }

        // If the band has no texture assigned, the renderers keep what they showed.
        if (texture == null)
            return;

        // Single mesh renderer
        if (meshRenderer)
        {
            ApplyTexture(meshRenderer, materialSlotToChange, texture);
        }

        // Multi-renderer && slot
        foreach (var rs in meshRenderers)
        {
            if (rs == null || !rs.renderer) continue;
            ApplyTexture(rs.renderer, rs.materialSlot, texture);
        }
    }

    void ApplyTexture(Renderer r, int slot, Texture texture)
    {
        // Renderer.materials returns this renderer's own material instances, so the change stays
        // off the shared asset; slots outside the array are ignored.
        var mats = r.materials; // aqcuires the material arrays for a prop
        if (slot >= 0 && slot < mats.Length)
        {
            mats[slot].mainTexture = texture;
        }
    }
}
