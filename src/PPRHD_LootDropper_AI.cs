using DALDELOR.Scripts.ToolsEngine;
using System;
using System.Collections.Generic;
using AI.Agents;
using Assets.Scripts.Utils;
using Characters.Stats;
using Survival;
using UnityEngine;

public class PPRHD_LootDropper_AI : PPRHD_LootDropper_Entity
{
    //Survival gold coin drop – static state shared across all AI instances.
    //_survivalGoldDropCooldownEnd is a global timestamp so enemies killed within
    //the post-drop cool-down window neither accumulate progress nor trigger drops.
    private static float _survivalGoldDropAccumulator;
    /// <summary>
    /// Static fields outlive scenes, so this reference is what detects a new run and triggers the
    /// reset.
    /// </summary>
    private static ISurvivalMode _survivalGoldDropTrackedRun;
    private static float _survivalGoldDropCooldownEnd = float.NegativeInfinity;
    /// <summary>
    /// -1 marks a threshold that has not been rolled. Rolled thresholds are at least 0.0001, so the
    /// marker never comes back.
    /// </summary>
    private static float _survivalGoldDropCurrentThreshold = -1f;

    PPRHD_EnemyType _myType;
    bool _isSurvivalMode;

    protected override void Awake()
    {
        // Must run first because it assigns _health. The casts below need a PPRHD_AI_Health and
        // throw for any other health type.
        base.Awake();

        ((PPRHD_AI_Health)_health).OnHitWall.AddListener(SpawnLootOnWallHit);
        ((PPRHD_AI_Health)_health).OnJumpedOn.AddListener(SpawnLootOnJump);
    }

    void Start()
    {
        // Set in Start, so a kill before Start reads the enum's default type.
        _myType = GetComponent<AIAgent>().EnemyType;
    }

    protected override void SpawnLootOnKill(PPRHD_Damage damage)
    {
        // Types not listed keep 0, so the perk coin count is rolled from 1 up to the perk level.
        int multiplier = 0;

        //Survival gold coin drop (runs alongside the normal pipeline, not instead of it).
        TrySpawnSurvivalGoldClipDrop();
        Gameplay.PlayerBuffDrops.OnEnemyKilled(this, _myType, transform.position);

        if (!_isSurvivalMode)
        {
            // The base drops flag-driven blood and coins at the hit position. The perk coins below
            // drop at this enemy's position.
            base.SpawnLootOnKill(damage);

            if (_myType == PPRHD_EnemyType.Shooter)
            {
                multiplier = 1;
            }
            else if (_myType == PPRHD_EnemyType.Berserker)
            {
                multiplier = 2;
            }
            else if (_myType == PPRHD_EnemyType.Mancubus)
            {
                multiplier = 2;
            }
            else if (_myType == PPRHD_EnemyType.Ghost)
            {
                multiplier = 1;
            }
            else if (_myType == PPRHD_EnemyType.Brute)
            {
                multiplier = 2;
            }
            else if (_myType == PPRHD_EnemyType.CryingMan)
            {
                multiplier = 2;
            }
            else if (_myType == PPRHD_EnemyType.GuardPistol)
            {
                multiplier = 1;
            }
            else if (_myType == PPRHD_EnemyType.GuardShotgun)
            {
                multiplier = 1;
            }
            else if (_myType == PPRHD_EnemyType.GuardRocket)
            {
                multiplier = 1;
            }
            else if (_myType == PPRHD_EnemyType.Janitor)
            {
                multiplier = 1;
            }
            else if (_myType == PPRHD_EnemyType.Boss_Butcher)
            {
                multiplier = 5;
            }
            else if (_myType == PPRHD_EnemyType.BombGuy)
            {
                multiplier = 2;
            }
            else if (_myType == PPRHD_EnemyType.Chaingunner)
            {
                multiplier = 2;
            }
            else if (_myType == PPRHD_EnemyType.MagAgent)
            {
                multiplier = 2;
            }
            else if (_myType == PPRHD_EnemyType.CannibalRocket)
            {
                multiplier = 1;
            }
            else if (_myType == PPRHD_EnemyType.Shotgunner)
            {
                multiplier = 1;
            }
            else if (_myType == PPRHD_EnemyType.RedZombie)
            {
                multiplier = 1;
            }
            else if (_myType == PPRHD_EnemyType.SpawnPool)
            {
                multiplier = 2;
            }
            else if (_myType == PPRHD_EnemyType.CrossedTurret)
            {
                multiplier = 2;
            }

            if (StatType.NormalClips_MobDrops_Perk.Level() > 0 && RandomUtil.GetChance(35))
            {
                // Brute (2) with perk level 1 rolls 1 to 3, and a roll of 2.4 spawns 3 coins.
                SpawnLoot(PPRHD_ItemPickupType.coin, 100, 1, multiplier + StatType.NormalClips_MobDrops_Perk.Level(), transform.position);
            }
        }
    }

    /// <summary>
    /// Spawns the survival gold clip on <c>position</c> when the current enemy kill pushes
    /// the running category-weighted accumulator past the configured threshold.  After a drop
    /// the accumulator is reset and a per-run random cool-down window begins; during the
    /// cool-down window the accumulator does not advance and no drop can
    /// fire from this method.  The cool-down persists across wave boundaries.
    ///
    /// This method runs alongside the normal loot pipeline, which also runs in survival (its
    /// coins are the run's experience); <see cref="_isSurvivalMode"/> is never set.
    /// </summary>
    private void TrySpawnSurvivalGoldClipDrop()
    {
        ISurvivalMode survival = SurvivalMode.Instance;
        if (survival == null || !survival.IsEnabled) return;
        SurvivalGoldCoinDropConfig cfg = survival.Config?.GoldCoinDrop;
        if (cfg == null) return;
        float goldDropRate = survival.GoldDropRate;

        //New survival run (the run object changes on main-menu teardown / new start):
        //reset accumulator, threshold, and cool-down.
        if (!ReferenceEquals(_survivalGoldDropTrackedRun, survival))
        {
            _survivalGoldDropTrackedRun = survival;
            _survivalGoldDropAccumulator = 0f;
            _survivalGoldDropCurrentThreshold = -1f;
            // Divides by the drop rate, so rate 2 turns 30–60 s into 15–30 s. A rate of 0 gives an
            // infinite cool-down for the run.
            _survivalGoldDropCooldownEnd = Time.time
                + UnityEngine.Random.Range(30f, 60f)
                  / goldDropRate;
        }

        //Inside cool-down: don't count, don't accumulate.
        if (Time.time < _survivalGoldDropCooldownEnd) return;

        SurvivalEnemyCategory category = SurvivalEnemyPriority.GetCategory((PPRHD_EnemyType)_myType);
        // Example: weight 1, rate 1.5, threshold 5. Each kill adds 1.5, so the fourth kill (6.0)
        // drops.
        float weight = GetSurvivalGoldDropWeight(category, cfg);
        // Categories with no weight neither count toward nor trigger a drop.
        if (weight <= 0f) return;

        //Update accumulator per enemy kill (weighted supply, scaled by Gold Drop Rate).
        _survivalGoldDropAccumulator += weight * goldDropRate;

        //Lazy-init the current threshold from the config center + jitter.
        if (_survivalGoldDropCurrentThreshold <= 0f)
            _survivalGoldDropCurrentThreshold = RollSurvivalGoldDropThreshold(cfg);

        //Does not reach the threshold yet: wait for next kill.
        if (_survivalGoldDropAccumulator < _survivalGoldDropCurrentThreshold) return;

        //Threshold reached: spawn gold coin at the kill position.
        System.Collections.Generic.List<PPRHD_ItemPickup> goldSpawned =
            SpawnLoot(PPRHD_ItemPickupType.gold_coin, 100, 1f, 1f, transform.position);

        //Successful drop: reset accumulator, roll next threshold, start cool-down.
        _survivalGoldDropAccumulator = 0f;
        _survivalGoldDropCooldownEnd = Time.time
            + cfg.GetCooldown(survival.WaveTime.Value) / goldDropRate;
        // Rolled here, so the lazy init above only happens on a run's first counted kill.
        _survivalGoldDropCurrentThreshold = RollSurvivalGoldDropThreshold(cfg);

        //Highlight + enable fall rescue.
        PPRHD_ItemPickup droppedGoldCoin = (goldSpawned != null && goldSpawned.Count > 0)
            ? goldSpawned[0] : null;
        // SpawnLoot returns null if this component is disabled. The accumulator and cool-down are
        // already reset either way.
        if (droppedGoldCoin != null)
        {
            survival.HighlightGoldCoin(droppedGoldCoin.gameObject);
            droppedGoldCoin.EnableFallRescue(cfg.FallRescueHeight);
        }
    }

    /// <summary>Returns the configured Light/Heavy/Special/Bosses gold-drop weight for <c>category</c>.</summary>
    private static float GetSurvivalGoldDropWeight(SurvivalEnemyCategory category, SurvivalGoldCoinDropConfig cfg)
    {
        switch (category)
        {
            case SurvivalEnemyCategory.Light:   return cfg.LightWeight;
            case SurvivalEnemyCategory.Heavy:   return cfg.HeavyWeight;
            case SurvivalEnemyCategory.Special: return cfg.SpecialWeight;
            case SurvivalEnemyCategory.Bosses:  return cfg.BossesWeight;
            default:                            return 0f;
        }
    }

    /// <summary>Rolls a per-cycle threshold: <c>Threshold ± ThresholdJitter</c>, with a minimum of <c>0.0001</c>.</summary>
    private static float RollSurvivalGoldDropThreshold(SurvivalGoldCoinDropConfig cfg)
    {
        // Example: Threshold 10 with jitter 3 rolls between 7 and 13.
        float center = Mathf.Max(0.0001f, cfg.Threshold);
        float jitter = Mathf.Max(0f, cfg.ThresholdJitter);
        if (jitter <= 0f) return center;
        float rolled = center + UnityEngine.Random.Range(-jitter, jitter);
        return Mathf.Max(0.0001f, rolled);
    }

    protected void SpawnLootOnWallHit()
    {
        //Spawn heal
        if (!_isSurvivalMode)
        {
            if (Singleton<PPRHD_player_ability_manager>.Instance.IsUnlocked(AbilityType.Heal))
            {
                // Range(0, 1) spawns nothing on a roll of exactly 0, otherwise one piece.
                SpawnLoot(PPRHD_ItemPickupType.blood, 100, 0, 1, transform.position);
            }
        }
    }

    protected void SpawnLootOnJump()
    {
        if (!_isSurvivalMode)
        {
            if (Singleton<PPRHD_player_ability_manager>.Instance.IsUnlocked(AbilityType.Heal))
            {
                SpawnLoot(PPRHD_ItemPickupType.blood, 100, 0, 1, transform.position);
            }
        }
    }
}
