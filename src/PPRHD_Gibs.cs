/*
 * Runs a pooled gore object made of rigidbody pieces: it throws the pieces apart, sprays blood
 * decals, then shrinks them and hands itself back to the pool. Each piece's starting local scale,
 * position and rotation are recorded once. On every enable, scales are reset, and positions and
 * rotations are reset only after a despawn. A detonation switches the pieces to dynamic, pushes
 * them and prints decals. StartDestroying stops the trail particles and starts ScaleDown, which
 * finishes with OnDespawned. OnDespawned freezes the pieces, removes the object from the gore
 * manager's counters and despawns it through the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Utils;
using UnityEngine.Serialization;
using UnityTimer;
using Zenject;
using Quaternion = UnityEngine.Quaternion;
using Random = UnityEngine.Random;
using Vector3 = UnityEngine.Vector3;

public class PPRHD_Gibs : BaseBehaviour, PPRHD_GoreObject, IPoolablePPRHD
{
    /// <summary>
    /// The gore category decides whether blood trails, the burst particles and the decals are
    /// spawned.
    /// </summary>
    [field: SerializeField] public PPRHD_GoreType GoreObjectType {get;set;}

    [Header("Force / FX")]
    public float ExplosionPower = 10f;
    /// <summary>
    /// Added to the caller's radius in explosion detonation only.
    /// </summary>
    public float ExplosionRadius = 2f;
    public float decalScale = 1.5f;

    /// <summary>
    /// A local-space impulse added to every piece on explosion detonation and scaled randomly by
    /// 0.8 to 1.2. It is ignored when its squared length is under 0.0001.
    /// </summary>
    [FormerlySerializedAs("AddForceOnGib")] public Vector3 AddForceForGibs = Vector3.zero;

    [Header("Gibs")]
    public List<Rigidbody> Gibs = new List<Rigidbody>();
    /// <summary>
    /// When set, explosion detonation drops the upwards modifier and adds a random sideways
    /// impulse.
    /// </summary>
    public bool randomDirectionForGib = false;

    /// <summary>
    /// These lists are indexed like Gibs at caching time and are filled once. OnEnable checks
    /// indices against their counts because Gibs may have changed since.
    /// </summary>
    private readonly List<Vector3> _initialLocalScales = new List<Vector3>();
    private readonly List<Collider> _cachedColliders = new List<Collider>();
    /// <summary>
    /// Trail pools created in OnEnable. They are told to stop on StartDestroying and on despawn.
    /// </summary>
    private readonly List<MELDEVO_ParticlePool> _attachedParticlePools = new List<MELDEVO_ParticlePool>();
    private readonly List<Vector3> _initialLocalPositions = new List<Vector3>();
    private readonly List<Quaternion> _initialLocalRotations = new List<Quaternion>();
    private UnityTimer.Timer collisionTimer;
    private Coroutine ScaleDownCoroutine;
    private Vector3 _initialRootScale;
    /// <summary>
    /// Trails are attached only once per instance, so a pooled object that is enabled again does
    /// not stack copies.
    /// </summary>
    private bool _trailsAttached = false;
    private bool _initialized = false;
    /// <summary>
    /// Set by OnDespawned so the next enable puts the pieces back in place. The first enable keeps
    /// the layout as it is.
    /// </summary>
    private bool _restorePieces = false;
    /// <summary>
    /// Falling pieces below this height are frozen in Update.
    /// </summary>
    private const float OutOfBoundsY = -200f;

    public bool IsDestroying {get;set;}

    /// <summary>
    /// Both Construct and Awake cache the pieces. The _initialized guard means whichever runs first
    /// records the layout.
    /// </summary>
    protected override void Construct()
    {
        base.Construct();
        CacheInitialPieces();
    }

    private void Awake()
    {
        _initialRootScale = transform.localScale;
        CacheInitialPieces();
    }

    /// <summary>
    /// A null entry still records defaults, so the indices stay aligned with Gibs.
    /// </summary>
    private void CacheInitialPieces()
    {
        if (_initialized)
            return;

        _initialized = true;
        foreach (var gib in Gibs)
        {
            var gibTransform = gib ? gib.transform : null;
            _initialLocalScales.Add(gibTransform ? gibTransform.localScale : Vector3.one);
            _initialLocalPositions.Add(gibTransform ? gibTransform.localPosition : Vector3.zero);
            _initialLocalRotations.Add(gibTransform ? gibTransform.localRotation : Quaternion.identity);
        }
    }

    /// <summary>
    /// Each pooled reuse restores scale, cancels pending shrinking, re-enables colliders and, for
    /// meat gibs, attaches blood trails.
    /// </summary>
    private void OnEnable()
    {
        transform.localScale = _initialRootScale;
        if (ScaleDownCoroutine != null)
        {
            StopCoroutine(ScaleDownCoroutine);
            ScaleDownCoroutine = null;
        }
        collisionTimer?.Cancel();
        collisionTimer = null;

        for (int i = 0; i < Gibs.Count; i++)
        {
            var gib = Gibs[i];
            if (gib)
            {
                if (i < _initialLocalScales.Count)
                    gib.transform.localScale = _initialLocalScales[i];

                if (_restorePieces && i < _initialLocalPositions.Count)
                    gib.transform.SetLocalPositionAndRotation(_initialLocalPositions[i], _initialLocalRotations[i]);

                var coll = gib.GetComponent<Collider>();
                if (coll && !coll.enabled)
                    coll.enabled = true;
            }
        }
        _restorePieces = false;

        // 💥 Прикрепляем следы только для кровавых частиц
        if (GoreObjectType == PPRHD_GoreType.GIBS_Meat && !_trailsAttached)
        {
            _trailsAttached = true;
            for (int i = 0; i < Gibs.Count; i++)
            {
                Rigidbody gib = Gibs[i];
                if (gib == null)
                    continue;
                
                // Pieces that already carry a trail pool, inactive children included, are skipped.
                var alreadyHasTrail = gib.GetComponentInChildren<MELDEVO_ParticlePool>(true);
                if (alreadyHasTrail != null)
                    continue;

                var trail = Instantiate(PPRHD_VFX_tools.Data.ParticlesBloodTrail, gib.transform);
                trail.transform.localPosition = Vector3.zero;
                var collider = gib.GetComponent<Collider>();
                // Trail sizing example: a bounds diagonal of 1.2 gives 0.6 and a scale of 0.6. A
                // diagonal of 0.6 gives 0.3, which is raised to 0.5. A missing collider or zero
                // bounds gives 0.2, then 0.1, then 0.5. The multiplier is therefore never below
                // 0.5.
                float objectSize = collider?.bounds.size.magnitude ?? 0f;
                if (objectSize <= 0f)
                    objectSize = 0.2f;

                objectSize /= 2f;
                if (objectSize <= 0.4f)
                    objectSize = 0.5f;

                trail.transform.localScale *= objectSize;

                var trailPool = trail.GetComponent<MELDEVO_ParticlePool>();
                if (trailPool != null)
                    _attachedParticlePools.Add(trailPool);
            }
        }

        IsDestroying = false;
    }

    /// <summary>
    /// Pieces that fell through the world are made kinematic so they stop falling, and they are
    /// skipped from then on.
    /// </summary>
    private void Update()
    {
        for (int i = 0; i < Gibs.Count; i++)
        {
            var gib = Gibs[i];
            if (!gib || gib.isKinematic)
                continue;

            if (gib.position.y <= OutOfBoundsY)
            {
                gib.linearVelocity = Vector3.zero;
                gib.angularVelocity = Vector3.zero;
                gib.isKinematic = true;
            }
        }
    }

    /// <summary>
    /// Marks the object as destroying, stops its trails and restarts the shrink, which ends by
    /// despawning the object.
    /// </summary>
    public void StartDestroying()
    {
        IsDestroying = true;

        if (_attachedParticlePools.Count > 0)
        {
            foreach (var pool in _attachedParticlePools)
            {
                if (pool != null)
                    pool.OnParticleSystemStopped();
            }
        }

        if (ScaleDownCoroutine != null)
            StopCoroutine(ScaleDownCoroutine);
        ScaleDownCoroutine = StartCoroutine(ScaleDown());
    }

    /// <summary>
    /// Removes the object from the gore counters when Unity destroys it outright, not only on pool
    /// despawn.
    /// </summary>
    public void OnDestroy() 
    {
        collisionTimer?.Cancel();
        PPRHD_GoreManager.TryRemoveGoreObjectIfContainsInAnyGoreCounter(this);
    }
    /// <summary>
    /// Meat gibs get a big blood burst at the point right away. The push itself runs in a
    /// coroutine.
    /// </summary>
    public void DetonateGibsExplosion(float explosionForce, Vector3 position, float explosionRadius, float upwardsModifier)
    {
        if (GoreObjectType == PPRHD_GoreType.GIBS_Meat)
            PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.CustomBloodHitBig,position,Vector3.up);
        
        StartCoroutine(DetonateNextFixedUpdate(explosionForce, position, explosionRadius, upwardsModifier));
    }

    /// <summary>
    /// Makes every piece dynamic with continuous collision and zero velocity first. The impulses
    /// are applied only after two physics steps have passed.
    /// </summary>
    private System.Collections.IEnumerator DetonateNextFixedUpdate(float explosionForce, Vector3 position, float explosionRadius, float upwardsModifier)
        {
            // Активируем рэгдолл и включаем колайдеры
            foreach (var gib in Gibs)
            {
                if (!gib)
                        continue;

                var coll = gib.GetComponent<Collider>();
                if (coll && !coll.enabled)
                    coll.enabled = true;

                gib.isKinematic = false;
                gib.collisionDetectionMode = CollisionDetectionMode.Continuous;
                gib.WakeUp();
                gib.linearVelocity = Vector3.zero;
                gib.angularVelocity = Vector3.zero;
            }

            // Дадим пройти двум физическим FixedUpdate'ам
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();

            if (randomDirectionForGib)
                upwardsModifier = 0;
            
            // Применяем взрыв
            foreach (var gib in Gibs)
            {
                if (!gib)
                    continue;

                // Example: explosionForce 5 and ExplosionPower 10 give an impulse of 15. A radius
                // of 1 and ExplosionRadius 2 give a reach of 3.
                gib.AddExplosionForce(explosionForce + ExplosionPower, position, explosionRadius + ExplosionRadius, upwardsModifier, ForceMode.Impulse);
                gib.AddTorque(gib.transform.right, ForceMode.Impulse);

                // 🔹 Добавляем случайное разлетание
                if (randomDirectionForGib)
                    gib.AddForce(Random.insideUnitCircle.normalized * (explosionForce + ExplosionPower), ForceMode.Impulse);

                if (AddForceForGibs.sqrMagnitude > 0.0001f)
                    gib.AddRelativeForce(AddForceForGibs * Random.Range(0.8f, 1.2f), ForceMode.Impulse);
            }

            SpawnDecalsOnDetonation();
        }

    /// <summary>
    /// Взрыв куска тела с учётом направления удара.
    /// </summary>
    /// <param name="positionOfGettingDamage">Где гиб получил урон.</param>
    /// <param name="explosionForce">Сила выброса.</param>
    /// <param name="normal">Нормаль поверхности из попадания.</param>
    public void DetonateGibsDirectionForce(Vector3 positionOfGettingDamage, float explosionForce, Vector3 normal)
    {
        // Перебираем все куски и задаём им вертикальный/боковой толчок
        foreach (var gibPart in Gibs)
        {
            if (gibPart == null) continue;
            gibPart.isKinematic = false;

            Vector3 dirAtoB = PPRHD_static_tools.GetDirectionAtoB(positionOfGettingDamage, gibPart.transform.position, randomizeXZ: true);
            dirAtoB += normal;
            dirAtoB += RandomUtil.NextDirectionV3() * 0.4f;

            // Example: a direction of (0,-1,0.5) points downward, and reflecting it gives
            // (0,1,0.5), so pieces are not driven into the ground.
            if (Vector3.Dot(dirAtoB, Vector3.down) > 0f)
            {
                dirAtoB = Vector3.Reflect(dirAtoB, Vector3.up); 
            }

            dirAtoB = dirAtoB.normalized;
            // The direction is normalized, so the impulse size is always explosionForce plus
            // ExplosionPower. A zero direction gives no push.
            gibPart.AddForce(dirAtoB * (explosionForce + ExplosionPower), ForceMode.Impulse);
            gibPart.AddTorque(gibPart.transform.right, ForceMode.Impulse);
        }

        SpawnDecalsOnDetonation();
    }

    /// <summary>
    /// Casts rays from one unit above the object, up to 6 units, on the Default layer. At most two
    /// hits get a spray and a stain, and only for meat gibs and generic enemy corpses.
    /// </summary>
    private void SpawnDecalsOnDetonation()
    {
        var hits = PPRHD_static_tools.CrossCast(transform.position + Vector3.up, distanceOfRays: 6f, LayerMask.GetMask("Default")); // no need in PPRHD_Obstruction
        int spawned = 0;
        foreach (var hit in hits)
        {
            if (hit.collider == null) 
                continue; // фильтруем
            if ((GoreObjectType == PPRHD_GoreType.GIBS_Meat || 
                GoreObjectType == PPRHD_GoreType.CORPSES_CorpseGenericEnemy)) 
            {
                PPRHD_VFX_tools.PrintBloodDecalSpray(hit.point, hit.normal, decalScale, true);
                PPRHD_VFX_tools.PrintBloodDecalBigStain(hit.point, hit.normal, decalScale, true);
                spawned++;
                if (spawned >= 2) 
                    break;
            }
        }
    }

    /// <summary>
    /// Shrinks the pieces one at a time rather than together. Each frame moves the scale a factor
    /// of deltaTime times 10 toward zero. Unity's vector comparison is approximate, so each loop
    /// ends once the scale is close enough to zero.
    /// </summary>
    private System.Collections.IEnumerator ScaleDown()
    {
        foreach (Rigidbody gib in Gibs)
        {
            if (gib == null) 
                continue;
            
            while (gib.transform.localScale != Vector3.zero)
            {
                gib.transform.localScale = Vector3.Lerp(gib.transform.localScale, Vector3.zero, Time.deltaTime * 10);
                yield return null;
            }
        }
        OnDespawned();
        if (ScaleDownCoroutine != null)
        {
            StopCoroutine(ScaleDownCoroutine);
            ScaleDownCoroutine = null;
        }
    }
    /// <summary>
    /// Can be called directly or at the end of ScaleDown. It freezes and sleeps every piece so the
    /// next use starts still, and flags the layout for restoring before returning the object to the
    /// pool.
    /// </summary>
    public void OnDespawned()
    {
        if (ScaleDownCoroutine != null)
        {
            StopCoroutine(ScaleDownCoroutine);
            ScaleDownCoroutine = null;
        }
        collisionTimer?.Cancel();
        collisionTimer = null;

        if (_attachedParticlePools.Count > 0)
        {
            foreach (var pool in _attachedParticlePools)
            {
                if (pool != null)
                    pool.OnParticleSystemStopped();
            }
        }

        for (int i = 0; i < Gibs.Count; i++)
        {
            var gib = Gibs[i];
            if (!gib)
                continue;

            gib.linearVelocity = Vector3.zero;
            gib.angularVelocity = Vector3.zero;
            gib.isKinematic = true;
            gib.Sleep();
        }
        IsDestroying = false;
        _restorePieces = true;
        PPRHD_GoreManager.TryRemoveGoreObjectIfContainsInAnyGoreCounter(this);
        Pool.Instance.Despawn( gameObject );
    }
}
