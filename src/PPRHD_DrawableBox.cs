/*
 * Runs a physics box that, each time it is drawn, rolls a loot asset and shows that loot's decals,
 * and spills the loot when it is destroyed. Erasing puts scrambled decals back, blocks the drop
 * and damages the box, so repeated erasing ends up destroying it. The _dropLoot flag, set by
 * drawing and cleared by erasing or an undrawn start, decides in OnDied whether anything spawns.
 * On Nightmare difficulty the roll can instead pick a bomb loot, which fires a ring of bomb
 * prefabs, or a zombie loot. Save stores the loot by asset name, and Load turns it back into
 * ForceLootOnSpawn for Start to apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Utils;
using Difficulties;
using Extensions;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using Zenject;

public class PPRHD_DrawableBox : PPRHD_DrawableObjectBase
{
    [Inject] DiContainer diContainer;
    public List<PPRHD_DrawableBoxLoot> LootList = new();
    List<PPRHD_DrawableBoxLoot> availableLootItems = new();
    public int[] NightmareBombCounts = { 1, 3 };
    public Vector2 NightmareBombSideSpeed = new(2f, 3.5f);
    public Vector2 NightmareBombUpSpeed = new(4f, 5f);
    public PPRHD_DrawableBoxLoot ForceLootOnSpawn;

    public List<DecalProjector> decalsTexts;
    public List<DecalProjector> decalsIcons;

    [Header("Nightmare Bombs")]
    public PPRHD_DrawableBoxLoot NightmareBombLoot;
    public GameObject NightmareBombPrefab;
    [Range(0f, 1f)] public float NightmareBombChance;

    [Header("Nightmare Zombie")]
    public PPRHD_DrawableBoxLoot NightmareZombieLoot;
    [Range(0f, 1f)] public float NightmareZombieChance;


    PPRHD_Destructible _pprhdDestructibleHealth;
    /// <summary>
    /// Erases allowed before OnErazed deals a killing hit; with 3, the fourth erase destroys the
    /// box.
    /// </summary>
    int _eraseAmountsMax = 3;
    int _eraseAmounts;
    Rigidbody _rb;
    bool _dropLoot = true;
    /// <summary>
    /// Loot rolled by the last draw or forced at start; UpdateGraphics(true), OnDied and Save all
    /// read it.
    /// </summary>
    [SerializeField] PPRHD_DrawableBoxLoot currentLoot;

    [Inject]
    void Construct()
    {
        // Start subscribes to the destructible and OnDrawn pushes the rigidbody, so both rely on
        // the components cached here.
        availableLootItems = new List<PPRHD_DrawableBoxLoot>(LootList);
        _pprhdDestructibleHealth = GetComponent<PPRHD_Destructible>();
        _rb = GetComponent<Rigidbody>();
    }

    protected override void Start()
    {
        base.Start();
        _pprhdDestructibleHealth.OnDied.AddListener(OnDied);
        // A forced loot, which Load also fills from the saved loot name, starts the box drawn with
        // _dropLoot left true, unless Load restored the box as erased.
        if (ForceLootOnSpawn && (alreadyDrawn || !DrawnOrErasedOnce))
        {
            currentLoot = ForceLootOnSpawn;
            UpdateGraphics(true);
            return;
        }
        // With no forced loot the box starts erased and empty, so destroying it before any draw
        // spawns nothing.
        UpdateGraphics(false);
        _dropLoot = false;
        alreadyDrawn = false;
    }

    public override void OnDrawn()
    {
        // Once set, alreadyDrawn stays true here; Save writes it, and Start reads it on reload.
        if (!alreadyDrawn)
        {
            alreadyDrawn = true;
        }

        base.OnDrawn();
        _dropLoot = true;

        // Loot is rolled again on every draw, so erasing and redrawing gives a fresh roll.
        ChooseLoot();

        UpdateGraphics(true);

        // Upward impulse of 3 to 5 units, independent of mass ratio only through
        // ForceMode.Impulse, makes the drawn box hop.
        _rb.AddForce(Vector3.up * UnityEngine.Random.Range(3f, 5f), ForceMode.Impulse);
    }

    void UpdateGraphics(bool drawn)
    {
        if (drawn)
        {
            foreach (var decalText in decalsTexts)
            {
                decalText.material = currentLoot.textMaterial;
            }

            foreach (var decalIcon in decalsIcons)
            {
                decalIcon.material = currentLoot.iconMaterial;
            }
        }
        else
        {
            foreach (var decalText in decalsTexts)
            {
                // Each decal takes the next material from the shared erasable set, so text and
                // icon decals get scribbles rather than loot art.
                decalText.material = PPRHD_VFX_tools.Data.erasableDecals.NextItem();
            }

            foreach (var decalIcon in decalsIcons)
            {
                decalIcon.material = PPRHD_VFX_tools.Data.erasableDecals.NextItem();
            }
        }
    }

    public override void OnErazed()
    {
        base.OnErazed();
        UpdateGraphics(false);
        _dropLoot = false;
        _eraseAmounts++;

        // Every erase costs 3 health, whether or not it reaches the erase limit.
        _pprhdDestructibleHealth.Damage(new PPRHD_Damage(3f));
        if (_eraseAmounts > _eraseAmountsMax)
        {
            _pprhdDestructibleHealth.Damage(new PPRHD_Damage(999));
        }
    }

    void OnDied(PPRHD_Damage pprhdDamage)
    {
        // An erased box, or one never drawn, breaks without dropping anything.
        if (!_dropLoot)
            return;

        // Bomb loot replaces the normal SpawnLoot path entirely, so its own lootObjects and pickup
        // type are not spawned.
        if (NightmareBombLoot && currentLoot == NightmareBombLoot)
        {
            SpawnNightmareBombs();
            return;
        }

        currentLoot.SpawnLoot(transform.position + Vector3.up, transform.rotation, diContainer);
    }

    PPRHD_DrawableBoxLoot RollNightmareLoot()
    {
        // Outside Nightmare, or with no difficulty service, the roll is skipped and ChooseLoot
        // falls back to the weighted list.
        if (DifficultiesService.Instance?.CurrentDifficulty != DifficultyType.Nightmare)
            return null;

        var roll = UnityEngine.Random.value;
        if (NightmareBombLoot && NightmareBombPrefab)
        {
            if (roll < NightmareBombChance)
                return NightmareBombLoot;
            // Moving the roll past the bomb band stacks the two chances: with bomb 0.1 and zombie
            // 0.2, a roll of 0.25 becomes 0.15 and picks the zombie, so the zombie covers 0.1 to
            // 0.3. If the bomb prefab is missing, the zombie band starts at 0 instead.
            roll -= NightmareBombChance;
        }

        if (NightmareZombieLoot && roll < NightmareZombieChance)
            return NightmareZombieLoot;

        return null;
    }

    void SpawnNightmareBombs()
    {
        var spawnPos = transform.position + Vector3.up;
        // Sparks play before the guards, so even a box with no bomb prefab or count shows the
        // burst.
        PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.Sparks, spawnPos);

        if (!NightmareBombPrefab || NightmareBombCounts == null || NightmareBombCounts.Length == 0)
            return;

        // One entry is drawn at random; with { 1, 3 } the box fires either one or three bombs.
        var count = NightmareBombCounts[UnityEngine.Random.Range(0, NightmareBombCounts.Length)];
        if (count <= 0)
            return;

        // Bombs are spaced evenly around a random start: with three bombs and a base of 40 degrees
        // they head out at 40, 160 and 280 degrees.
        var baseSpreadAngle = UnityEngine.Random.Range(0f, 360f);
        var boxColliders = GetComponentsInChildren<Collider>();
        var spawnedColliders = new List<Collider>();
        for (int i = 0; i < count; i++)
        {
            var bomb = diContainer.InstantiatePrefab(NightmareBombPrefab, spawnPos, Quaternion.identity, null);
            var bombColliders = bomb.GetComponentsInChildren<Collider>();
            foreach (var bombCollider in bombColliders)
            {
                foreach (var spawnedCollider in spawnedColliders)
                {
                    // Each new bomb ignores the earlier bombs and the dying box, so they don't
                    // knock into each other at the shared spawn point.
                    Physics.IgnoreCollision(bombCollider, spawnedCollider);
                }
                foreach (var boxCollider in boxColliders)
                {
                    Physics.IgnoreCollision(bombCollider, boxCollider);
                }
            }
            spawnedColliders.AddRange(bombColliders);
            if (bomb.TryGetComponent(out Rigidbody rb))
            {
                var spreadAngle = baseSpreadAngle + i * 360f / count;
                var side = Quaternion.Euler(0f, spreadAngle, 0f) * Vector3.forward
                    * UnityEngine.Random.Range(NightmareBombSideSpeed.x, NightmareBombSideSpeed.y);
                var up = Vector3.up * UnityEngine.Random.Range(NightmareBombUpSpeed.x, NightmareBombUpSpeed.y);

                rb.isKinematic = false;
                // VelocityChange sets the speed straight from the side and up ranges, whatever the
                // bomb's mass.
                rb.AddForce(side + up, ForceMode.VelocityChange);
            }
        }
    }

    void ChooseLoot()
    {
        var nightmareLoot = RollNightmareLoot();
        // A nightmare result wins; otherwise the weighted pick is used, and it can be null if
        // LootList is empty or weightless.
        currentLoot = nightmareLoot ?? GetRandomLoot();
        GameSounds.Instance.PlayOneShot(currentLoot.FSound, transform.position);
    }

    public PPRHD_DrawableBoxLoot GetRandomLoot()
    {
        if (LootList == null || LootList.Count == 0)
        {
            Debug.LogWarning("Loot list is empty.");
            return null;
        }

        // Weighted pick: with weights 1 and 3 the total is 4, and a random value of 0.5 gives
        // point 2. The first entry brings the running sum to 1, so 2 > 1 skips it, and the second
        // entry brings it to 4 and is returned.
        var totalWeight = LootList.Sum(item => item.spawnWeight);
        if (totalWeight <= 0f)
        {
            Debug.LogError("Total weight must be greater than 0.");
            return null;
        }

        var point = UnityEngine.Random.value * totalWeight;
        var cumulativeWeight = 0f;
        for (var i = 0; i < LootList.Count; i++)
        {
            cumulativeWeight += LootList[i].spawnWeight;
            if (point > cumulativeWeight) continue;
            return LootList[i];
        }

        // Reached only if rounding leaves the point just above the final sum; the last entry is
        // returned.
        return LootList[^1];
    }

    PPRHD_DrawableBoxLoot FindLoot(string lootName)
    {
        // Nightmare loots are searched too, because a saved name can come from RollNightmareLoot,
        // whose results need not be in LootList.
        var loot = LootList.Find(l => l.name == lootName);
        if (!loot && NightmareBombLoot && NightmareBombLoot.name == lootName) loot = NightmareBombLoot;
        if (!loot && NightmareZombieLoot && NightmareZombieLoot.name == lootName) loot = NightmareZombieLoot;
        return loot;
    }

    public override Type SavedDataType => typeof(Saved);

    public override object Save()
    {
        return new Saved
        {
            AlreadyDrawn = alreadyDrawn,
            DrawnOrErasedOnce = DrawnOrErasedOnce,
            IgnoreChanges = IgnoreChanges,
            EraseAmounts = _eraseAmounts,
            PickupName = currentLoot?.name ?? string.Empty,
        };
    }

    public override void Load(object data)
    {
        var saved = (Saved)data;
        _eraseAmounts = saved.EraseAmounts;
        // A box saved as erased, having been drawn or erased before, gets its erase count lowered
        // by one before base.Load runs.
        if (saved.DrawnOrErasedOnce && !saved.AlreadyDrawn && _eraseAmounts > 0)
            _eraseAmounts--;
        // A loot set in the inspector takes priority over the saved name.
        if (ForceLootOnSpawn == null && !saved.PickupName.IsNullOrEmpty())
        {
            ForceLootOnSpawn = FindLoot(saved.PickupName);
        }
        base.Load(data);
    }

    [Serializable]
    public class Saved : PPRHD_DrawableObjectBase.Saved
    {
        /// <summary>
        /// Restores progress toward the erase limit across saves.
        /// </summary>
        public int EraseAmounts;
        public string PickupName;
    }
}
