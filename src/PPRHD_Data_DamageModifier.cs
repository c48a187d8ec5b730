/*
 * An asset holding damage modifiers for each damage type, applied to incoming damage. TryHandle
 * scales the amount by the first modifier whose type matches the damage. With no match, armor
 * rules can zero any damage that does not strip armor. Either way, an amount near zero is reported
 * as absorbed, and any damage that is not ignored counts as handled.
 */
using System;
using System.Collections.Generic;
using Extensions;
using Gameplay;
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(fileName = "PPRHD_Data_DamageModifier_", menuName =  "DALDELOR/Data/PPRHD_Data_DamageModifier")]
public class PPRHD_Data_DamageModifier : SerializedScriptableObject, IDamageHandler
{
    public List<PPRHD_damage_type> FallWhenInJumpByShot = new();
    
    public bool ArmorRules;
    public bool FireProtection;
    
    public List<DamageModifier> DamageModifiers;

    public bool TryGet(PPRHD_Damage damage, out DamageModifier damageModifier)
    {
        // Find returns the first match or null, so a later duplicate entry for the same type never
        // applies.
        damageModifier = DamageModifiers.Find(x => x.DamageType == damage.DamageType);

        return damageModifier != null;
    }

    public bool TryGet(PPRHD_damage_type damageType, out DamageModifier damageModifier)
    {
        damageModifier = DamageModifiers.Find(x => x.DamageType == damageType);

        return damageModifier != null;
    }
    
    public bool TryHandle(PPRHD_Damage damage)
    {
        if (damage.IsIgnored)
            return false;

        if (TryGet(damage, out DamageModifier damageModifier))
        {
            damage.DamageAmount *= damageModifier.Multilplier;
                
            if (damage.DamageAmount.EqualsTo(0f, 1e-07f))
                damage.OnHandled(DamageHandleResult.Absorbed);
                
            // Returning here means armor rules never apply once a type-specific modifier exists.
            return true;
        }

        if (ArmorRules && !damage.StripsArmor)
            damage.DamageAmount *= 0f;

        if (damage.DamageAmount.EqualsTo(0f, 1e-07f))
            damage.OnHandled(DamageHandleResult.Absorbed);
            
        return true;
    }

    public void AddAllDamageTypes()
    {
        foreach (var type in Enum.GetValues(typeof(PPRHD_damage_type)))
        {
            // New entries have multiplier 0, so each type starts fully absorbed. Calling this
            // again appends duplicates that Find never reaches.
            var temp = new DamageModifier();
            temp.DamageType = (PPRHD_damage_type)type;
            temp.Multilplier = 0;
            temp.AddPainChance = 0;
            temp.StunChance = 0;
            DamageModifiers.Add(temp);
        }
    }
}

[Serializable]
public class DamageModifier
{
    public PPRHD_damage_type DamageType;
    public float StunChance;
    public float Multilplier = 1;
    public float AddPainChance = 0.1f;
}
