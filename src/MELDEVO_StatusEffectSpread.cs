using AI.Agents;
using Extensions;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

//общая логика распространения статус-эффектов вокруг объектов.
//используется MELDEVO_StatusEffectPreset_Fire для огненного распространения
public static class MELDEVO_StatusEffectSpread
{
    //распространить пресет вокруг origin в радиусе (только объекты со StatusEffectManager, без самого source).
    //skipPlayer — не трогать игрока
    public static void SpreadInRadius(Vector3 origin, float radius, StatusEffectPreset preset,
        LayerMask targetMask, MELDEVO_StatusEffectManager source, bool skipPlayer = false)
    {
        if (preset == null || radius <= 0f) return;

        // Without the raycasting singleton the mask is 0, which turns off the wall check below.
        LayerMask transparentMask = Singleton<PPRHD_raycasting_tools>.Instance != null
            ? Singleton<PPRHD_raycasting_tools>.Instance.CheckOnlyStaticGeometry : default;

        // Trigger colliders are ignored, so only solid colliders can receive the spread.
        Collider[] hits = Physics.OverlapSphere(origin, radius, targetMask, QueryTriggerInteraction.Ignore);
        if (hits.Length == 0) return;

        var processed = new System.Collections.Generic.HashSet<MELDEVO_StatusEffectManager>();

        foreach (Collider hit in hits)
        {
            if (hit == null) continue;
            if (!hit.TryGetComponentInParent(out MELDEVO_StatusEffectManager target)) continue;
            if (target == source) continue; // не поджигать себя
            if (!processed.Add(target)) continue; //один объект = одна проверка: один из его коллайдеров
                                                  //мог уже пройти, другой — упереться в стену (как в TryAgridSurface)
            if (skipPlayer && target.PlayerLocomotion != null) continue;

            // A target is skipped when static geometry lies between origin and the centre of this
            // collider's bounds.
            if (transparentMask.value != 0
                && Physics.Linecast(origin, hit.bounds.center, transparentMask, QueryTriggerInteraction.Ignore))
                continue;

            target.AddStatusEffect(preset);
        }
    }

    //смерть горящего объекта: вспышка огня по размеру носителя и поджиг соседей в радиусе (кроме игрока)
    public static void FireDeathBurstAndSpread(Vector3 center, System.Collections.Generic.List<Collider> carrierColliders,
        float radius, StatusEffectPreset preset, MELDEVO_StatusEffectManager source)
    {
        if (preset == null) return;

        // The size is the bounds diagonal of the first collider. A 1×2×1 box gives about 2.45, so
        // the particle scale is about 3.45, and with no colliders the scale is 2.
        float bodySize = carrierColliders != null && carrierColliders.Count > 0
            ? carrierColliders[0].bounds.size.magnitude : 1f;
        PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.StatusEffectFireEnd, center, Vector3.up, 1f + bodySize);
        // The death burst never sets the player alight.
        SpreadInRadius(center, radius, preset, preset.SpreadTargetMask, source, skipPlayer: true);
    }
}
