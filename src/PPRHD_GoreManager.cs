/*
 * Caps how much gore stays in the scene and spawns the gore prefabs that feed that cap. OnAwake
 * builds one counter per gore type, each with a soft and a hard limit, and registers it in
 * GoreTypeCounters. Each spawn method creates an object, adds it to the matching counter with
 * CountGoreObject and then calls CleanUp. CleanUp asks the oldest entry to fade once the soft
 * limit is reached and despawns it outright at the hard limit. Objects leave a counter list
 * through the static TryRemoveGoreObjectIfContainsInAnyGoreCounter, so cleanup finishes only when
 * a gore object reports its own removal.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Utils;
using Extensions;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using Zenject;
using DALDELOR.Scripts;

public class PPRHD_GoreManager : Singleton<PPRHD_GoreManager>
{
    /// <summary>
    /// Every counter lookup in this class scans this list and matches on GoreObjectType, so a type
    /// with no entry here is never counted or cleaned.
    /// </summary>
    public List<PPRHD_GoreTypeCounter> GoreTypeCounters = new();

    [Inject]
    private DiContainer diContainer;

    /// <summary>
    /// Direct references to the counters created in OnAwake; the gib spawn methods read
    /// GibsMeatZombie directly for their hard-cap check.
    /// </summary>
    public PPRHD_GoreTypeCounter Blood;
    public PPRHD_GoreTypeCounter Bulletwholes;
    public PPRHD_GoreTypeCounter Smoke;
    public PPRHD_GoreTypeCounter BloodPuddle;
    public PPRHD_GoreTypeCounter DropletBlood;
    public PPRHD_GoreTypeCounter GibsMeatZombie;
    public PPRHD_GoreTypeCounter CorpseGeneric;
    public PPRHD_GoreTypeCounter ShellGeneric;

    /// <summary>
    /// The counters must exist before any spawn call. Each one pairs a soft limit, where old
    /// objects start fading, with a hard limit, where they are removed at once. For example, Blood
    /// starts fading at 90 decals and forces removal at 100, while ShellGeneric has only one slot
    /// between 30 and 31.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();

        Blood = new PPRHD_GoreTypeCounter();
        Blood.GoreObjectType = PPRHD_GoreType.DECALS_Blood;
        Blood.MaxGoreObjectsAmountSoft = 90;
        Blood.MaxGoreObjectsAmountHard = 100;
        GoreTypeCounters.Add(Blood);
        
        Bulletwholes = new PPRHD_GoreTypeCounter();
        Bulletwholes.GoreObjectType = PPRHD_GoreType.DECALS_BulletWhole;
        Bulletwholes.MaxGoreObjectsAmountSoft = 50;
        Bulletwholes.MaxGoreObjectsAmountHard = 100;
        GoreTypeCounters.Add(Bulletwholes);
        
        Smoke = new PPRHD_GoreTypeCounter();
        Smoke.GoreObjectType = PPRHD_GoreType.DECALS_Smoke;
        Smoke.MaxGoreObjectsAmountSoft = 50;
        Smoke.MaxGoreObjectsAmountHard = 100;
        GoreTypeCounters.Add(Smoke);

        BloodPuddle = new PPRHD_GoreTypeCounter();
        BloodPuddle.GoreObjectType = PPRHD_GoreType.DECALS_BloodPlane;
        BloodPuddle.MaxGoreObjectsAmountSoft = 15;
        BloodPuddle.MaxGoreObjectsAmountHard = 30;
        GoreTypeCounters.Add(BloodPuddle);

        DropletBlood = new PPRHD_GoreTypeCounter();
        DropletBlood.GoreObjectType = PPRHD_GoreType.DROPLET_Generic;
        DropletBlood.MaxGoreObjectsAmountSoft = 10;
        DropletBlood.MaxGoreObjectsAmountHard = 15;
        GoreTypeCounters.Add(DropletBlood);

        GibsMeatZombie = new PPRHD_GoreTypeCounter();
        GibsMeatZombie.GoreObjectType = PPRHD_GoreType.GIBS_Meat;
        GibsMeatZombie.MaxGoreObjectsAmountSoft = 5;
        GibsMeatZombie.MaxGoreObjectsAmountHard = 7;
        GoreTypeCounters.Add(GibsMeatZombie);
        
        CorpseGeneric = new PPRHD_GoreTypeCounter();
        CorpseGeneric.GoreObjectType = PPRHD_GoreType.CORPSES_CorpseGenericEnemy;
        CorpseGeneric.MaxGoreObjectsAmountSoft = 10;
        CorpseGeneric.MaxGoreObjectsAmountHard = 15;
        GoreTypeCounters.Add(CorpseGeneric);
        
        ShellGeneric = new PPRHD_GoreTypeCounter();
        ShellGeneric.GoreObjectType = PPRHD_GoreType.SHELLS_Generic;
        ShellGeneric.MaxGoreObjectsAmountSoft = 30;
        ShellGeneric.MaxGoreObjectsAmountHard = 31;
        GoreTypeCounters.Add(ShellGeneric);
    }
    
    /// <summary>
    /// Appends to the end of the list, so earlier entries sit nearer index 0; an object whose type
    /// has no counter is ignored.
    /// </summary>
    public void CountGoreObject(PPRHD_GoreObject goreObject)
    {
        foreach (var counter in GoreTypeCounters)
        {
            if (counter.GoreObjectType == goreObject.GoreObjectType)
            {
                counter.GoreObjectList.Add(goreObject);
            }
        }
    }

    /// <summary>
    /// Asks up to amount entries to start their own destruction instead of removing them. The
    /// objects stay in the list until they call TryRemoveGoreObjectIfContainsInAnyGoreCounter
    /// themselves.
    /// </summary>
    private void RemoveOldestSoft(int amount, PPRHD_GoreType goreObjectType)
    {
        foreach (var counter in GoreTypeCounters)
        {
            if (counter.GoreObjectType == goreObjectType)
            {
                // amount is clamped to the list size, so asking for 3 with 2 listed runs 2 passes.
                if (amount > counter.GoreObjectList.Count)
                {
                    amount = counter.GoreObjectList.Count;
                }

                for (int i = 0; i < amount; i++)
                {
                    PPRHD_GoreObject goreObject = null;
                    // Each pass takes the first entry not already destroying, so objects fading
                    // from an earlier call are skipped; if none is left, the pass does nothing.
                    goreObject = counter.GoreObjectList.FirstOrDefault(x => x.IsDestroying == false);

                    if (goreObject != null)  
                    {
                        goreObject.StartDestroying();
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Removes entries immediately from the front of the list, for when fading objects have pushed
    /// the count up to the hard limit.
    /// </summary>
    private void RemoveOldestHard(int amount, PPRHD_GoreType goreObjectType)
    {
        foreach (var counter in GoreTypeCounters)
        {
            if (counter.GoreObjectType == goreObjectType)
            {
                if (amount > counter.GoreObjectList.Count)
                {
                    amount = counter.GoreObjectList.Count;
                }

                for (int i = 0; i < amount; i++)
                {
                    // The entry is taken off the list before despawning, so its later self-removal
                    // call finds nothing to remove.
                    PPRHD_GoreObject goreObject =  counter.GoreObjectList[0];
                    counter.GoreObjectList.RemoveAt(0);

                    var mono = goreObject as MonoBehaviour;
                    // Poolable objects go back through OnDespawned; anything else has its
                    // GameObject destroyed.
                    if (mono is IPoolablePPRHD ok)
                    {
                        ok.OnDespawned();
                    }
                    else
                    {
                        Destroy(mono.gameObject);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Called right after CountGoreObject, so the count already includes the new object. With
    /// Blood, the 90th decal gives a count of 90, which is soft full but not hard full, so one old
    /// decal starts fading. If fading decals are still listed when the count reaches 100, the
    /// oldest one is removed outright. Below the soft limit nothing happens.
    /// </summary>
    public void CleanUp(PPRHD_GoreObject goreObject)
    {
        foreach (var counter in GoreTypeCounters)
        {
            if (counter.GoreObjectType == goreObject.GoreObjectType)
            {
                if (counter.CheckIfSoftFull() == true && !counter.CheckIfHardFull())
                {
                    RemoveOldestSoft(1, goreObject.GoreObjectType);
                }
                else if (counter.CheckIfSoftFull() == true && counter.CheckIfHardFull() == true)
                {
                    RemoveOldestHard(1, goreObject.GoreObjectType);
                }
            }
        }
    }
    
    /// <summary>
    /// Static entry point for gore objects that are being destroyed or despawned; it does nothing
    /// when no manager instance exists.
    /// </summary>
    public static void TryRemoveGoreObjectIfContainsInAnyGoreCounter(PPRHD_GoreObject goreObject)
    {
        if (PPRHD_GoreManager.Instance == null)
        {
            return;
        }

        PPRHD_GoreManager.Instance.RemoveGoreObjectIfContainsInAnyGoreCounter(goreObject);
    }

    /// <summary>
    /// Removes the object from every counter of its type; an object that is not listed is left
    /// alone.
    /// </summary>
    private void RemoveGoreObjectIfContainsInAnyGoreCounter(PPRHD_GoreObject goreObject)
    {
        foreach (var counter in GoreTypeCounters)
        {
            if (counter.GoreObjectType == goreObject.GoreObjectType)
            {
                if (counter.GoreObjectList.Contains(goreObject))
                {
                    counter.GoreObjectList.Remove(goreObject);
                }
            }
        }
    }
    
    /// <summary>
    /// Spawns a decal from the pool facing along the surface normal and, if it carries a
    /// PPRHD_Decal, counts it and gives it a random look. A prefab without that component is
    /// returned as spawned and is not counted.
    /// </summary>
    public GameObject PrintDecal(GameObject decal, Vector3 position, Vector3 normal, float scale, bool constantScale = false, bool doNotRotate = false)
    {
        var go = Pool.Instance.Spawn(decal, position, Quaternion.LookRotation(normal));

        var DecalComponent = go.transform.GetComponent<PPRHD_Decal>();

        if(DecalComponent)
        {
            CountGoreObject(DecalComponent);
            CleanUp(DecalComponent);
            var goScale = go.transform.localScale;
            // Half the time the x scale is negated to mirror the decal.
            if (RandomUtil.GetChance(50))
            {
                goScale.x *= -1f;
            }

            go.transform.localScale = goScale;
            // The spin is around the normal, so the decal stays flat on the surface.
            if (DecalComponent.notRotate == false)
            {
                go.transform.RotateAround(position, normal, Random.Range(0, 360));   
            }

            if (DecalComponent.decal_projector != null)
            {
                // Projector decals are pushed 0.15 to 0.2 units out along the normal and then
                // turned to face back into the surface.
                go.transform.position += go.transform.forward * (Random.Range(0.05f, 0.1f) + 0.1f);

                go.transform.forward *= -1f;
            }

            if (DecalComponent.RandomizeOnSpawn == true)
            {
                // With constantScale false, a random factor from 0.7 to 1.5 is used and the scale
                // argument is ignored.
                if (constantScale == false)
                {
                    go.transform.localScale *= Random.Range(0.7f, 1.5f);
                }
                else
                {
                    go.transform.localScale *= scale;
                }

                if (DecalComponent.decal_projector != null)
                {
                    // The x scale passed here may be negative after the mirror step.
                    DecalComponent.EmitDropDecal(DecalComponent.transform.localScale.x, true);
                }
            }
            else
            {
                // Decals that are not randomized always use the caller's scale.
                go.transform.localScale *= scale;
            }
        }

        return go;
    }

    /// <summary>
    /// Droplets are instantiated rather than pooled and count against the counter matching their
    /// own GoreObjectType; half of them also print a blood decal at 0.25 scale.
    /// </summary>
    public GameObject SpawnDroplet(Vector3 position, Vector3 normal)
    {
        GameObject go = Instantiate(PPRHD_VFX_tools.Data.Droplet, position, Quaternion.identity);
        go.transform.forward = normal;
        
        PPRHD_GoreObject goreObject = go.GetComponent<PPRHD_GoreObject>();
        CountGoreObject(goreObject);
        CleanUp(goreObject);
        
        if (RandomUtil.GetChance(50))
        {
            PPRHD_VFX_tools.PrintBloodDecal(position, normal, 0.25f, false);    
        }
        
        return go;
    }
    
    /// <summary>
    /// Spawns a corpse prefab, using the pool when it has a PoolEntry, and launches each corpse and
    /// gib component inside it using the hit data. Every gore object found is then counted and
    /// cleaned.
    /// </summary>
    public GameObject SpawnGorePack(Transform transformFromWhereToSpawn, GameObject corpse, PPRHD_Damage damage, Color tintColor)
    {
        Transform transform = transformFromWhereToSpawn;
        transform.position = transformFromWhereToSpawn.position;
        
        GameObject go = null;

        // A zero hit force becomes 2 so gibs still move; damage.HitForce stays changed for the
        // rest of this call.
        if (damage.HitForce == 0)
        {
            damage.HitForce = 2;
        }
        
        if (corpse.TryGetComponent(out PoolEntry poolEntry))
        {
            go = Pool.Instance.Spawn(corpse, transform.position, transform.rotation);    
        }
        else
        {
            go = Instantiate(corpse, transform.position, transform.rotation);
        }
        
        var goreList = go.GetComponentsInChildren<PPRHD_GoreObject>();

        foreach (var goreObject in goreList)
        {
            if (goreObject is PPRHD_Corpse rb)
            {
                var forceSpecificMultiplier = 1f;

                if (damage.DamageType == PPRHD_damage_type.ShotgunPellet)
                {
                    forceSpecificMultiplier = 2f;
                }
                
                rb.tintHack = tintColor;
                rb.Initialise(true);
                rb.SetupDroppedFromEnemy();

                // Corpses need a force of at least 10, and raising it here also raises the force
                // that later gibs in the loop receive.
                if (damage.HitForce <= 10f)
                {
                    damage.HitForce = 10f;
                }
                
                // The impulse is HitDirection times HitForce times 1.5 times the multiplier, plus
                // one unit up. A shotgun hit with force 4 is raised to 10, giving 30 along the hit
                // direction.
                rb.rb.AddForceAtPosition(damage.HitDirection * (damage.HitForce * 1.5f * forceSpecificMultiplier) + Vector3.up, damage.HitPosition, ForceMode.Impulse);
                // A fixed backward tip around the body's right axis.
                rb.rb.AddTorque(rb.rb.transform.right * -50f, ForceMode.Impulse);
            }
            
            
            if (goreObject is PPRHD_Gibs gibs)
            {
                // Explosions and wall hits throw gibs along the hit direction; other damage bursts
                // them from the spawn point, using HitForce as both force and radius with an
                // upward modifier of 1.
                if (damage.DamageType == PPRHD_damage_type.Explosion || damage.DamageType == PPRHD_damage_type.WallHit)
                {
                    gibs.DetonateGibsDirectionForce(damage.PositionOfGettingDamage, damage.HitForce, damage.HitDirection);
                }
                else
                {
                    gibs.DetonateGibsExplosion(damage.HitForce, transform.position, damage.HitForce, 1f);    
                }
            }
            
            
            CountGoreObject(goreObject);
            CleanUp(goreObject);
        }
        
        return go;
    }

    /// <summary>
    /// Spawns and detonates one gib prefab. The cap check uses the meat gib counter whatever gib is
    /// passed: once it holds its hard limit of 7, the call only plays a large blood hit effect and
    /// returns null.
    /// </summary>
    public PPRHD_Gibs SpawnGibsExplosionForce(GameObject gibsToSpawn, Transform transformWhereToSpawn, float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 1f, float gibsScale = 1f)
    {
        if (explosionForce == 0)
        {
            explosionForce = 2;
        }

        if (GibsMeatZombie.GoreObjectList.Count >= GibsMeatZombie.MaxGoreObjectsAmountHard)
        {
            PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesBloodHitBig, transformWhereToSpawn.position, transformWhereToSpawn.forward);
            return null;
        }

        GameObject go = null;
        
        if (gibsToSpawn.TryGetComponent(out PoolEntry poolEntry))
        {
            go = Pool.Instance.Spawn(gibsToSpawn, transformWhereToSpawn.position, transformWhereToSpawn.rotation);    
        }
        else
        {
            go = Instantiate(gibsToSpawn, transformWhereToSpawn.position, transformWhereToSpawn.rotation);
        }
        
        // gibsScale multiplies the spawned object's current local scale.
        go.transform.localScale *= gibsScale;
        
        PPRHD_Gibs gibs = null;
        if (go.GetComponent<PPRHD_Gibs>())
        {
            gibs = go.GetComponent<PPRHD_Gibs>();
        }

        // If the spawned object has no PPRHD_Gibs, it stays in the scene uncounted and null is
        // returned.
        if (gibs)
        {
            gibs.DetonateGibsExplosion(explosionForce, explosionPosition, explosionRadius, upwardsModifier);
            CountGoreObject(gibs);
            CleanUp(gibs);
        }
        
        return gibs;
    } 

    /// <summary>
    /// Same flow as SpawnGibsExplosionForce, but pushes the gibs away from positionOfGettingDamage
    /// along normal and has no scale step.
    /// </summary>
    public PPRHD_Gibs SpawnGibsDirectionForce(GameObject gibsToSpawn, Transform transformWhereToSpawn, float explosionForce, Vector3 positionOfGettingDamage, Vector3 normal)
    {
        if (explosionForce == 0)
        {
            explosionForce = 2;
        }
        
        if (GibsMeatZombie.GoreObjectList.Count >= GibsMeatZombie.MaxGoreObjectsAmountHard)
        {
            PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesBloodHitBig, transformWhereToSpawn.position, transformWhereToSpawn.forward);
            return null;
        }

        PPRHD_Gibs gibs = null;
        GameObject go = null;

        if (gibsToSpawn.TryGetComponent(out PoolEntry poolEntry))
        {
            go = Pool.Instance.Spawn(gibsToSpawn, transformWhereToSpawn.position, transformWhereToSpawn.rotation);
        }
        else
        {
            go = Instantiate(gibsToSpawn, transformWhereToSpawn.position, transformWhereToSpawn.rotation);
        }
        
        if (go.GetComponent<PPRHD_Gibs>())
        {
            gibs = go.GetComponent<PPRHD_Gibs>();
        }

        if (gibs)
        {
            gibs.DetonateGibsDirectionForce(positionOfGettingDamage, explosionForce, normal);
            CountGoreObject(gibs);
            CleanUp(gibs);
        }

        return gibs;
    }

    /// <summary>
    /// Puddle placement limits: surface normals need a dot of at least 0.98 with up, which is about
    /// 11.5 degrees of tilt, and sampled heights may differ from the center by at most 0.03.
    /// </summary>
    private const float PuddleFlatDot       = 0.98f;
    private const float PuddleMaxHeightDiff = 0.03f;
    /// <summary>
    /// Eight samples place one ray every 45 degrees around the puddle edge. Each ray starts 0.3
    /// above and reaches 0.6, so it finds ground up to 0.3 below the center.
    /// </summary>
    private const int   PuddleEdgeSamples   = 8;
    private const float PuddleEdgeRayHeight = 0.3f;
    /// <summary>
    /// The cached radius is multiplied by 1.2 and 0.9, so an edge 0.5 from the center is tested at
    /// 0.54.
    /// </summary>
    private const float PuddleMaxScaleMp    = 1.2f;
    private const float PuddleEdgeRadiusMp  = 0.9f;

    /// <summary>
    /// Holds one radius per prefab, filled on first use and never cleared.
    /// </summary>
    private readonly Dictionary<GameObject, float> _puddleRadiusCache = new();

    /// <summary>
    /// Picks a random puddle prefab and places it only where the ground around the spot is flat;
    /// otherwise it returns null and spawns nothing.
    /// </summary>
    public MELDEVO_BloodPuddle SpawnPuddle(Vector3 position, float sccaleMp = 1f)
    {
        GameObject prefab = RandomUtil.NextItem(PPRHD_VFX_tools.Data.BloodPuddles);
        float radius = GetPuddleRadius(prefab) * PuddleMaxScaleMp * PuddleEdgeRadiusMp;

        if (!IsFlatAreaForPuddle(position, radius))
        {
            return null;
        }

        GameObject go = Instantiate(prefab, position, Quaternion.identity);
        // Applies a random yaw of 0 to 180 degrees around the puddle's up axis.
        go.transform.RotateAround(position, go.transform.up, Random.Range(0f, 180f));

        MELDEVO_BloodPuddle puddle = go.GetComponent<MELDEVO_BloodPuddle>();
        CountGoreObject(puddle);
        CleanUp(puddle);

        return puddle;
    }

    /// <summary>
    /// Every sample must hit the Default layer, lie within the height limit and face nearly up; the
    /// first failure rejects the spot. The center itself is not sampled.
    /// </summary>
    private static bool IsFlatAreaForPuddle(Vector3 center, float radius)
    {
        int mask = LayerMask.GetMask("Default");
        float maxDist = PuddleEdgeRayHeight * 2f;

        for (int i = 0; i < PuddleEdgeSamples; i++)
        {
            float angle = i * Mathf.PI * 2f / PuddleEdgeSamples;
            Vector3 offset = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * radius;

            if (!EasyRaycastVisualizer3D.Raycast(center + offset + Vector3.up * PuddleEdgeRayHeight, Vector3.down, out RaycastHit hit, maxDist, mask))
            {
                return false;
            }
            if (Mathf.Abs(hit.point.y - center.y) > PuddleMaxHeightDiff) { return false; }
            if (Vector3.Dot(hit.normal, Vector3.up) < PuddleFlatDot) { return false; }
        }

        return true;
    }

    // фактический радиус пролитой лужи: максимальный горизонтальный размер
    // bounds её мешей в локальных осях объекта (лужа поворачивается случайно),
    // кешируется на префаб
    private float GetPuddleRadius(GameObject prefab)
    {
        if (_puddleRadiusCache.TryGetValue(prefab, out float cachedRadius))
        {
            return cachedRadius;
        }

        // Each bounds corner is taken from the child mesh's space into world space and back into
        // the prefab root's space, so child offsets and scales are included.
        Transform puddleTransform = prefab.transform;
        float maxExtent = 0f;

        foreach (var mf in prefab.GetComponentsInChildren<MeshFilter>(true))
        {
            if (mf.sharedMesh == null) { continue; }
            Bounds localBounds = mf.sharedMesh.bounds;
            // все 4 угла горизонтального сечения bounds
            for (int sx = -1; sx <= 1; sx += 2)
            {
                for (int sz = -1; sz <= 1; sz += 2)
                {
                    Vector3 cornerLocal = localBounds.center + Vector3.Scale(localBounds.extents, new Vector3(sx, 0f, sz));
                    Vector3 cornerInPuddle = puddleTransform.InverseTransformPoint(mf.transform.TransformPoint(cornerLocal));
                    // Only the larger of |x| and |z| is kept, so a centered 0.8 by 0.6 mesh gives
                    // 0.4.
                    maxExtent = Mathf.Max(maxExtent, Mathf.Abs(cornerInPuddle.x), Mathf.Abs(cornerInPuddle.z));
                }
            }
        }

        // A prefab with no meshes or empty bounds falls back to a radius of 1.
        if (maxExtent <= 0f)
        {
            maxExtent = 1f;
        }

        _puddleRadiusCache[prefab] = maxExtent;
        return maxExtent;
    }

    /// <summary>
    /// Blood tears are instantiated and pointed along forwardDir but are not added to any counter.
    /// </summary>
    public MELDEVO_BloodTear SpawnBloodTear(Vector3 position, Vector3 forwardDir, float scaleMp = 1f)
    {
        var bloodTearPrefab = RandomUtil.NextItem(PPRHD_VFX_tools.Data.BloodTears);
        var go = Instantiate(bloodTearPrefab, position, Quaternion.identity);

        go.transform.forward = forwardDir;

        return go.GetComponent<MELDEVO_BloodTear>();
    }
}


/// <summary>
/// Soft and hard limits for gibs keyed by gib type, using the same greater-or-equal checks as
/// PPRHD_GoreTypeCounter.
/// </summary>
public class PPRHD_GibsCounter
{
    /// Type of decal
    public PPRHD_GibsType DecalType;
    
    public int MaxGibsAmountSoft = 3;
    public int MaxGibsAmountHard = 6;
    public List<PPRHD_Gibs> GibsList = new ();

    /// <summary>
    /// Full means the count has reached the limit, so with the default of 3 the third entry already
    /// makes it soft full.
    /// </summary>
    public bool CheckIfSoftFull()
    {
        if (GibsList.Count >= MaxGibsAmountSoft)
        {
            return true;
        }

        return false;
    }

    public bool CheckIfHardFull()
    {
        if (GibsList.Count >= MaxGibsAmountHard)
        {
            return true;
        }

        return false;
    }
}

/// <summary>
/// Holds the listed objects of one gore type in spawn order along with its two limits; the defaults
/// of 3 and 6 apply unless OnAwake sets others.
/// </summary>
public class PPRHD_GoreTypeCounter
{
    /// Type of gore object
    public PPRHD_GoreType GoreObjectType;
    
    public int MaxGoreObjectsAmountSoft = 3;
    public int MaxGoreObjectsAmountHard = 6;
    public List<PPRHD_GoreObject> GoreObjectList = new ();

    /// <summary>
    /// Returns true as soon as the count equals the limit.
    /// </summary>
    public bool CheckIfSoftFull()
    {
        if (GoreObjectList.Count >= MaxGoreObjectsAmountSoft)
        {
            return true;
        }

        return false;
    }

    public bool CheckIfHardFull()
    {
        if (GoreObjectList.Count >= MaxGoreObjectsAmountHard)
        {
            return true;
        }

        return false;
    }
}
