/*
 * Knife ability powered by blood instead of charges. Starting needs blood, enables the melee
 * collider and hooks its damage event; each running frame drains blood until none is left, then
 * stops. Each damaged target spawns a shotgun ammo pickup at its position.
 */
using Characters;
using Characters.Stats;
using DG.Tweening;
using FMODUnity;
using DALDELOR.Scripts.ToolsEngine;
using UniRx;
using UnityEngine;
using Zenject;

public class PPRHD_ability_handknife : PPRHD_ability_base
{
    public PPRHD_wpn_melee_collider MeleeCollider;

    public float ResourceAmountToGive = 5;
    public PPRHD_ResourceType ResourceTypeToGive = PPRHD_ResourceType.ammo_shotgun;
    public float BloodCost = 50;
    public float DamageAmount = 999;
    public float ForceAmount = 5;
    public override AbilityType Type => AbilityType.HandKnife;

    private UnityTimer.Timer meleeColliderTimer;
    
    public override void InitAbility()
    {
        base.InitAbility();
        // Copies the damage and force settings to the collider once, at init.
        MeleeCollider.damageAmount = DamageAmount;
        MeleeCollider.forceAmount = ForceAmount;
    }

    public override bool TryStartAbility()
    {
		// Ignores the base checks for lock state, charges and running state; only blood above zero
		// is required.
		if (Singleton<PPRHD_player_inventory>.Instance.GetResourceAmount(PPRHD_ResourceType.blood) > 0)
		{
			StartAbility();
			Debug.Log("ABILITY KNIFE STARTED");
			Singleton<PPRHD_player_feedback>.Instance.flash_screen(Singleton<PPRHD_UI>.Instance.Flash.PickUpColor, 1, -1);
            MeleeCollider.myCollider.enabled = true;
            
            MeleeCollider.OnDamagedAnything.AddListener(OnKilledAnything);
            return true;
        }
        Singleton<PPRHD_player_feedback>.Instance.DrawMessageGameplay("Not enough <sprite=1>blood", false, true, false);
        return false;
    }

	public override void OnUpdate()
	{
		Debug.Log("ABILITY KNIFE RUN");
		if (Singleton<PPRHD_player_inventory>.Instance.GetResourceAmount(PPRHD_ResourceType.blood) > 0)
        {
            // Drains BloodCost per scaled second, so at 50 per second, 100 blood lasts about 2
            // seconds.
            Singleton<PPRHD_player_inventory>.Instance.AddResourceAmount(PPRHD_ResourceType.blood, -Time.deltaTime * BloodCost);
        }
        else
        {
            Singleton<PPRHD_player_feedback>.Instance.DrawMessageGameplay("Not enough <sprite=1>blood", false, true, false);
            StopAbility();
        }
    }

    public override void StopAbility()
    {
        Debug.Log("ABILITY KNIFE STOPED");
        MeleeCollider.myCollider.enabled = false;
        base.StopAbility();
    }

    void OnKilledAnything(GameObject killedObject)
    {
        // ResourceAmountToGive is truncated to int, so 5.9 spawns 5.
        Singleton<PPRHD_item_pickups_global_spawner>.Instance.SpawnPickup(Singleton<PPRHD_item_pickups_global_spawner>.Instance.shotgunAmmoPickup, (int)ResourceAmountToGive, killedObject.transform.position);
	}
}
