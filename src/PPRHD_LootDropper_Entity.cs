/*
 * Connects an object's health events to loot. On death it may drop blood, on a 25% roll when
 * spawnBloodOnDeath is set and Heal is unlocked, and it drops a coin when spawnCoinOnDeath is set.
 * It also offers an empty on-damage hook for subclasses.
 */
using DALDELOR.Scripts.ToolsEngine;
using Assets.Scripts.Utils;
using UnityEngine;

public class PPRHD_LootDropper_Entity : PPRHD_LootDropper_base
{
    public bool spawnCoinOnDeath = false;
    public bool spawnBloodOnDeath = true;

    protected PPRHD_Health_Base _health;

    protected override void Awake()
    {
        base.Awake();

        // Needs a PPRHD_Health_Base on the same GameObject; the AI subclass casts this field to
        // its own health type.
        _health = GetComponent<PPRHD_Health_Base>();
        _health.OnDamaged.AddListener(SpawnLootOnShoot);
        _health.OnDied.AddListener(SpawnLootOnKill);
    }

    protected virtual void SpawnLootOnKill(PPRHD_Damage damage)
    {
        //Spawn heal
        if (RandomUtil.GetChance(25) && spawnBloodOnDeath && DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_ability_manager>.Instance.Get(AbilityType.Heal).IsUnlocked)
        {
            SpawnLoot(PPRHD_ItemPickupType.blood, 100, 1, 1, damage.HitPosition);
        }

        if (spawnCoinOnDeath)
        {
            SpawnLoot(PPRHD_ItemPickupType.coin, 100, 1, 1, damage.HitPosition);
        }
    }

    protected virtual void SpawnLootOnShoot(PPRHD_Damage damage)
    {
    }
}
