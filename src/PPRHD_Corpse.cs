/*
 * Drives a dead body left in the level. While enabled it sits in a static set, it may leave one
 * blood puddle once its rigidbody sleeps, and it glows as a pencil target while the player is
 * hurt. Fire damage that would kill it instead swaps its materials for a charred one, and the
 * per-submesh emission of that material fades over a cool-down. Only that charred state is written
 * to and read back from a save. When a level load is spawning targets, the corpse skips its spawn
 * torque, has its animator and velocities cleared in OnEnable, and is laid flat in Start.
 */
using System.Collections;
using System.Collections.Generic;
using DALDELOR.Scripts.ToolsEngine;
using Assets.Scripts.Utils;
using Zenject;
using Saves;
using UnityEngine;

public class PPRHD_Corpse : PPRHD_Destructible, PPRHD_GoreObject, ISavableAddon
{
    [Inject] PPRHD_GoreManager goreManager;

    [field: SerializeField]
    public PPRHD_GoreType GoreObjectType { get; set; }
    /// <summary>
    /// Optional injection: when it is absent, OnEnable never takes the load-restore path.
    /// </summary>
    [Inject(Optional = true)] ILevelProgress _levelProgress;
    public Transform puddleCheckerPoints;
    bool puddleSpawned;
    public bool SpawnPoodles = true;
    private Animator _animator;
    private Rigidbody _rigidbody;
    /// <summary>
    /// Filled in Construct from the direct children of puddleCheckerPoints; it stays empty when
    /// that transform is unset, which turns puddles off.
    /// </summary>
    private List<Transform> puddleChecks = new List<Transform>();
    public bool IsDestroying { get; set; }
    /// <summary>
    /// Kept so that ScaleDown can pass its own handle to StopCoroutine.
    /// </summary>
    Coroutine ScaleDownCoroutine;
    /// <summary>Трупы, восстановленные из сейва уровня, появляются стоя — таких кладём плашмя.</summary>
    private const float UprightLoadAngleThreshold = 25f;
    /// <summary>
    /// Set by RestoreAfterLoad in OnEnable and read once by Start, which runs after it.
    /// </summary>
    bool _restoredFromSave;
    bool _highlightForEraser;
    GameObject _highlight;
    Quaternion _highlightRotation;
    /// <summary>Все активные трупы.</summary>
    public static readonly HashSet<PPRHD_Corpse> Active = new HashSet<PPRHD_Corpse>();

    private Renderer[] _bodyRenderers;
    /// <summary>
    /// One block is shared by every corpse; SetBurnedSlots clears it before filling each slot, so
    /// no values carry over between renderers.
    /// </summary>
    static MaterialPropertyBlock _burnBlock;
    static readonly int BaseMapStId = Shader.PropertyToID("_BaseColorMap_ST");
    static readonly int EmissiveColorId = Shader.PropertyToID("_EmissiveColor");

    /// <summary>
    /// One replaced material slot: the renderer, the submesh material index and the tiling scaled
    /// for that renderer's size.
    /// </summary>
    struct BurnedSlot
    {
        public Renderer Renderer;
        public int Index;
        public Vector4 Tiling;
    }

    private readonly List<BurnedSlot> _burnedSlots = new List<BurnedSlot>();
    /// <summary>
    /// Time the glow started; a negative value means no glow is running, and Update then skips
    /// UpdateEmbers.
    /// </summary>
    private float _embersStartTime = -1f;
    private float _embersSeed;
    /// <summary>
    /// Emissive colour read from the charred material at burn time; every glow frame is scaled from
    /// this base.
    /// </summary>
    private Vector4 _embersColor;
    /// <summary>Красноватый оттенок, к которому уходит свечение при остывании.</summary>
    static readonly Vector4 EmbersCoolTint = new Vector4(1f, 0.45f, 0.35f, 1f);
    public bool IsBurned { get; private set; }

    /// <summary>
    /// Looks the component up on every access and is null when there is no Rigidbody.
    /// </summary>
    public Rigidbody rb => GetComponent<Rigidbody>();

    protected override void Construct()
    {
        base.Construct();
        
        if (puddleCheckerPoints != null)
        {
            // Iterating a Transform yields only its direct children, in hierarchy order.
            foreach (Transform item in puddleCheckerPoints)
            {
                puddleChecks.Add(item);
            }
        }
    }

    void Awake()
    {
        // Makes sure a status effect manager exists, which CheckForDeath later looks up to clear
        // the fire status.
        if (!TryGetComponent<MELDEVO_StatusEffectManager>(out _))
        {
            gameObject.AddComponent<MELDEVO_StatusEffectManager>();
        }

        // Кэш рендереров тела для обжига.
        if (_bodyRenderers == null)
        {
            _bodyRenderers = GetBodyRenderers();
        }
    }

    void OnEnable()
    {
        // The entry stays in the static set until OnDisable, so disabled corpses are not listed.
        Active.Add(this);
        // During a load-driven spawn the corpse is restored and skips the spawn spin.
        if (_levelProgress != null && _levelProgress.IsSpawningTargetsOnLoad)
        {
            RestoreAfterLoad();
            return;
        }

        if (rb)
        {
            // Impulse spin about the corpse's forward axis, so a fresh corpse topples.
            rb.AddTorque(rb.transform.forward * 100, ForceMode.Impulse);
        }
    }

    protected override void Start()
    {
        base.Start();

        // Труп, восстановленный из сейва, может стоять —
        // кладём его плашмя сразу на старте.
        if (_restoredFromSave)
        {
            // Cleared first so that the lay-down runs only once.
            _restoredFromSave = false;
            LayDownIfUpright();
        }
    }

    protected override void Update()
    {
        base.Update();

        // The single puddle attempt needs all of these: no earlier attempt, no charring, flesh
        // material, a body at rest, at least one checker point, and puddles turned on.
        if (puddleSpawned == false && IsBurned == false
            && MyHitMaterial == PPRHD_Entity_Health.PPRHD_hit_material.Flesh
            && rb.IsSleeping()
            && puddleChecks.Count > 0
            && SpawnPoodles)
        {
            // Set before the raycast, so each corpse makes one puddle attempt whether or not it
            // hits.
            puddleSpawned = true;

            Transform puddleChecker = puddleChecks.NextItem();
            RaycastHit hit = default;

            // Casts 0.3 units down on the Default layer. The chance roll of 33 runs only after a
            // hit, and the surface normal must have a dot with up above 0.98, which is at most
            // about 11.5 degrees from flat.
            if (EasyRaycastVisualizer3D.Raycast(puddleChecker.position, Vector3.down, ref hit, 0.3f, 
                LayerMask.GetMask("Default")) && RandomUtil.GetChance(33) && Vector3.Dot(hit.normal, Vector3.up) > 0.98f)
            {
                Singleton<PPRHD_GoreManager>.Instance.SpawnPuddle(hit.point, 1);
            }
        }

        // Runs every frame, whatever the puddle and burn state.
        UpdateEraserHighlight();
        if (_embersStartTime >= 0f)
        {
            UpdateEmbers();
        }
    }

    /// <summary>
    /// Труп, оставшийся от врага: спекулятивная проверка столкновений и подсветка для карандаша.
    /// </summary>
    public void SetupDroppedFromEnemy()
    {
        if (rb)
        {
            // Continuous speculative detection reduces tunnelling of a fast-moving body through
            // colliders.
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
        }

        _highlightForEraser = true;
    }

    /// <summary>
    /// Пока у игрока есть карандаш и здоровье не полное, труп подсвечивается.
    /// Иначе подсветка гасится. Условие проверяется каждый кадр.
    /// </summary>
    private void UpdateEraserHighlight()
    {
        if (!_highlightForEraser)
        {
            return;
        }

        PPRHD_player_locomotion_rb player = Singleton<PPRHD_player_locomotion_rb>.Instance;
        PPRHD_player_weapon_manager weaponManager = Singleton<PPRHD_player_weapon_manager>.Instance;
        // The highlight needs a living corpse that is not shrinking, a player below full health
        // and a pencil in the weapon manager; a missing player, health or weapon manager counts as
        // false.
        bool eraserOut = !IsDestroying && !IsDead
            && player && player.Health && player.Health.HealthPercent < 100f
            && weaponManager && weaponManager.HasWeapon(PPRHD_weapon_type.Pencil);

        if (eraserOut && !_highlight && PPRHD_VFX_tools.Data.corpseHighlight)
        {
            // Spawned at the centre of the collider bounds with no parent, then parented with its
            // world position kept, so it follows the body.
            _highlight = PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.corpseHighlight, GetBodyCenter(), null, 1f);
            _highlightRotation = _highlight.transform.rotation;
            _highlight.transform.SetParent(transform, true);
        }
        else if (!eraserOut && _highlight)
        {
            // Stopping the system lets existing particles finish, and dropping the reference lets
            // a later frame spawn a new highlight.
            _highlight.GetComponent<ParticleSystem>().Stop();
            _highlight = null;
        }

        // Дочерняя система наследует поворот трупа — держим мировой, пока подсветка жива.
        if (_highlight)
        {
            _highlight.transform.rotation = _highlightRotation;
        }
    }

    public void TintCorpse(Color tint)
    {
        // Reading materials gives each renderer its own material instances, so only this corpse is
        // recoloured; every submesh gets the same tint.
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer rend in renderers)
        {
            foreach (Material material in rend.materials)
            {
                material.color = tint;
            }
        }
    }

    // ---- Burning ---------------------------------------------------------

    /// <summary>
    /// Заменяет материалы трупа на обугленные. cooled=true — сразу остывший, без свечения.
    /// </summary>
    public void Burn(bool cooled = false)
    {
        // Only the first call does anything; later calls, including one from Load, return here.
        if (IsBurned)
        {
            return;
        }
        // Set before the material check, so without a configured charred material the corpse
        // counts as burned but keeps its look.
        IsBurned = true;

        PPRHD_VisualEffectsData data = PPRHD_VFX_tools.Data;
        Material burned = data.BurnedCorpseMaterial;
        if (!burned)
        {
            return;
        }

        List<Material> keep = data.BurnedCorpseKeepMaterials;
        // Тайлинг штампа масштабируется по размеру каждого рендерера.
        Vector4 stampTiling = burned.HasProperty(BaseMapStId)
            ? burned.GetVector(BaseMapStId)
            : new Vector4(1f, 1f, 0f, 0f);

        if (_bodyRenderers == null)
        {
            _bodyRenderers = GetBodyRenderers();
        }
        // Slots are rebuilt from scratch, which happens once per corpse because of the IsBurned
        // return above.
        _burnedSlots.Clear();
        foreach (Renderer renderer in _bodyRenderers)
        {
            if (!renderer)
            {
                continue;
            }

            Vector3 scale = renderer.transform.lossyScale;
            // Average absolute world scale: for lossyScale (1, 2, 3) it is 2, so a stamp tiling of
            // (2, 2, 0, 0) becomes (4, 4, 0, 0), with the offsets left unchanged.
            float avgScale = (Mathf.Abs(scale.x) + Mathf.Abs(scale.y) + Mathf.Abs(scale.z)) / 3f;
            Vector4 tiling = new Vector4(stampTiling.x * avgScale, stampTiling.y * avgScale,
                stampTiling.z, stampTiling.w);

            // sharedMaterials returns a copy of the array, so the edited array has to be assigned
            // back below; the charred material itself stays shared and is not instanced.
            Material[] mats = renderer.sharedMaterials;
            for (int i = 0; i < mats.Length; i++)
            {
                if (keep.Contains(mats[i]))
                {
                    continue; // материалы из списка исключений не заменяем
                }
                mats[i] = burned;
                // Each replaced index is recorded so that emission can later be set for that
                // submesh alone.
                _burnedSlots.Add(new BurnedSlot { Renderer = renderer, Index = i, Tiling = tiling });
            }
            renderer.sharedMaterials = mats;
        }

        // Zero when the charred material has no emissive property, which leaves the glow black.
        _embersColor = burned.HasProperty(EmissiveColorId)
            ? burned.GetVector(EmissiveColorId)
            : Vector4.zero;

        if (cooled)
        {
            // Cooled burns, such as one from a loaded save, skip the glow and go straight to zero
            // emission.
            _embersStartTime = -1f;
            SetBurnedSlots(Vector4.zero);
            return;
        }

        _embersStartTime = Time.time;
        _embersSeed = Random.value * 100f; // дрожь у каждого трупа в свой ритм
        SetBurnedSlots(_embersColor);      // первый кадр жара не должен быть чёрным
    }

    /// <summary>
    /// Свечение углей затухает за BurnedCorpseCoolTime и мерцает по шуму Перлина;
    /// по мере остывания цвет уходит к красноватому оттенку.
    /// </summary>
    private void UpdateEmbers()
    {
        // Floored at 0.1 seconds, so the division below never uses zero or a negative time.
        float coolTime = Mathf.Max(0.1f, PPRHD_VFX_tools.Data.BurnedCorpseCoolTime);
        // The envelope falls from 1 to 0 over coolTime, eased by a power of 1.6. With coolTime 10
        // and 5 seconds elapsed it is 0.5^1.6, about 0.33.
        float env = Mathf.Pow(Mathf.Clamp01(1f - (Time.time - _embersStartTime) / coolTime), 1.6f);
        if (env <= 0f)
        {
            // Once the body has fully cooled the glow stops for good: emission is zeroed and
            // Update no longer calls this method.
            _embersStartTime = -1f;
            SetBurnedSlots(Vector4.zero);
            return;
        }
        float core = Mathf.PerlinNoise(_embersSeed, Time.time * 1.35f);
        // Slow noise is remapped so that values from 0.3 to 0.7 span 0 to 1 with smooth ends;
        // outside that range the core is fully dim or fully bright.
        core = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((core - 0.3f) / 0.4f));
        float tremor = Mathf.PerlinNoise(_embersSeed + 37.1f, Time.time * 9f);
        // Brightness is the envelope times a core factor from 0.05 to 8 times a fast tremor of
        // ±15%. With envelope 0.33, core 0.5 and tremor 0.5 it is 0.33 × 4.025 × 1, about 1.33.
        float scale = env * Mathf.Lerp(0.05f, 8f, core) * Mathf.Lerp(0.85f, 1.15f, tremor);
        // At a scale of 1 or more the hue stays white; below 1 it blends toward the cool tint, so
        // dimmer embers look redder.
        Vector4 hue = Vector4.Lerp(EmbersCoolTint, Vector4.one, Mathf.Clamp01(scale));
        // The base emissive is tinted per channel and multiplied by the brightness, so it can go
        // above the material's own emission.
        SetBurnedSlots(Vector4.Scale(_embersColor, hue) * scale);
    }

    /// <summary>
    /// Задаёт тайлинг и свечение каждому обугленному слоту через MaterialPropertyBlock.
    /// </summary>
    private void SetBurnedSlots(Vector4 emissive)
    {
        _burnBlock ??= new MaterialPropertyBlock();
        foreach (BurnedSlot slot in _burnedSlots)
        {
            // Renderers destroyed since the burn are skipped.
            if (!slot.Renderer)
            {
                continue;
            }
            _burnBlock.Clear();
            _burnBlock.SetVector(BaseMapStId, slot.Tiling);
            _burnBlock.SetVector(EmissiveColorId, emissive);
            // The material index limits the block to the replaced submesh, so kept materials on
            // the same renderer are unaffected.
            slot.Renderer.SetPropertyBlock(_burnBlock, slot.Index);
        }
    }

    /// <summary>Тип сохраняемых данных: факт обугливания трупа.</summary>
    public System.Type SavedDataType => typeof(BurnSaved);

    /// <summary>Несгоревшие трупы не сохраняем.</summary>
    public bool DontSave => !IsBurned;

    public object Save()
    {
        return new BurnSaved { Burned = IsBurned };
    }

    public void Load(object data)
    {
        // Only a saved burned flag changes anything; any other data, or a false flag, is ignored.
        if (data is BurnSaved save && save.Burned)
        {
            // Loaded corpses are charred with no glow.
            Burn(cooled: true);
        }
    }

    private Renderer[] GetBodyRenderers()
    {
        List<Renderer> result = new List<Renderer>();
        foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
        {
            // Only mesh and skinned mesh renderers are charred, never particle, line or other
            // renderers; inactive children are included.
            if (renderer is MeshRenderer or SkinnedMeshRenderer)
            {
                result.Add(renderer);
            }
        }
        return result.ToArray();
    }

    public override void CheckForDeath(PPRHD_Damage damage)
    {
        // Fire damage that would kill a living, unburned corpse is absorbed once. Health goes back
        // to full, and once the body is charred, fire kills it through the base path.
        if (HealthAmount <= 0 && IsDead == false && damage.DamageType == PPRHD_damage_type.Fire && !IsBurned)
        {
            // Труп не умирает от огня, а обугливается.
            HealthAmount = HealthAmountMax;
            Burn();
            SpawnBurnSmoke();
            if (TryGetComponent<MELDEVO_StatusEffectManager>(out var statusManager))
            {
                statusManager.RemoveStatusEffect("fire");
            }
            return;
        }

        base.CheckForDeath(damage);
    }

    protected override void DeathEnd()
    {
        // A corpse that died from fire is destroyed outright instead of taking the base death
        // path.
        if (lastDamage.DamageType == PPRHD_damage_type.Fire)
        {
            if (gameObject != null)
            {
                Destroy(gameObject);
            }
            return;
        }

        base.DeathEnd();
    }

    public void StartDestroying()
    {
        // Marks the corpse as shrinking, which also turns off its pencil highlight in
        // UpdateEraserHighlight.
        IsDestroying = true;
        ScaleDownCoroutine = StartCoroutine(ScaleDown());
    }

    void OnDisable()
    {
        Active.Remove(this);
    }

    public void OnDestroy()
    {
        // Remove this corpse from the gore manager counters.
        PPRHD_GoreManager.TryRemoveGoreObjectIfContainsInAnyGoreCounter(this);

        // Return child pool entries to their pools.
        PoolEntry[] childEntries = GetComponentsInChildren<PoolEntry>();
        foreach (PoolEntry entry in childEntries)
        {
            entry.Despawn();
        }
    }

    protected override void OnHitByWall(RaycastHit raycastHit)
    {
        base.OnHitByWall(raycastHit);
        
        var damage = new PPRHD_Damage();
        // A wall hit deals 9999 WallHit damage with force 15 along the wall normal; WallHit is not
        // fire, so the charring branch in CheckForDeath does not apply.
        damage.DamageAmount = 9999;
        damage.DamageType = PPRHD_damage_type.WallHit;
        damage.HitDirection = raycastHit.normal;
        damage.HitForce = 15;
        damage.PositionOfGettingDamage = raycastHit.point;
        Damage(damage);
        
        PPRHD_VFX_tools.PrintBloodDecal(raycastHit.point, raycastHit.normal, DecalAndParticlesScale, false);
        
        Singleton<PPRHD_player_feedback>.Instance.ShakeSmall(transform.position);
    }

    /// <summary>
    /// The bool parameter shadows the rb property inside this method. True hands the body to
    /// physics: the animator is turned off, all constraints are cleared and a torque impulse is
    /// applied about the right axis. False keeps the animator driving the body.
    /// </summary>
    public void Initialise(bool rb)
    {
        if (GetComponent<Animator>())
        {
            _animator = GetComponent<Animator>();
        }

        _rigidbody = GetComponent<Rigidbody>();

        if (rb)
        {
            if (_animator)
            {
                _animator.enabled = false;
            }
            _rigidbody.constraints = RigidbodyConstraints.None;
            _rigidbody.AddTorque(transform.right * 10, ForceMode.Impulse);
             
        }
        else
        {
            if (_animator)
            {
                _animator.enabled = true;
            }
        }

        // Если задан tintHack, окрашиваем труп.
        if (tintHack != Color.white)
        {
            // White counts as no tint, so a pure white tint is never applied here.
            TintCorpse(tintHack);
        }
    }

    /// <summary>
    /// Загрузка уровня: выключаем аниматор, снимаем ограничения с Rigidbody и обнуляем скорости.
    /// Укладку плашмя выполняет Start.
    /// </summary>
    private void RestoreAfterLoad()
    {
        _restoredFromSave = true;

        // TryGetComponent writes null to _animator when there is no Animator.
        if (TryGetComponent<Animator>(out _animator))
        {
            _animator.enabled = false;
        }

        _rigidbody = GetComponent<Rigidbody>();
        // Constraints are cleared and velocities zeroed, so the saved pose is not disturbed before
        // Start lays it down.
        if (_rigidbody)
        {
            _rigidbody.constraints = RigidbodyConstraints.None;
            _rigidbody.linearVelocity = Vector3.zero;
            _rigidbody.angularVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Если труп стоит, поворачивает его на 90° вокруг горизонтальной оси
    /// в ту сторону (спиной или грудью), где больше свободного места.
    /// </summary>
    private void LayDownIfUpright()
    {
        Transform t = transform;
        // A tilt above the threshold means the body is already lying down; only near-upright
        // corpses are turned.
        if (Vector3.Angle(t.up, Vector3.up) > UprightLoadAngleThreshold)
        {
            return;
        }

        float bodyHeight = GetBodyHeight();
        Vector3 pivot = t.position;
        // Probe origin at half the body height above the root.
        Vector3 bodyCenter = pivot + Vector3.up * (bodyHeight * 0.5f);
        // Horizontal facing; a corpse facing straight up or down has none, so world forward is
        // used instead.
        Vector3 flatForward = Vector3.ProjectOnPlane(t.forward, Vector3.up).normalized;
        if (flatForward == Vector3.zero)
        {
            flatForward = Vector3.forward;
        }

        int groundMask = LayerMask.GetMask("Default");
        float freeSpine = FreeDistance(bodyCenter, -flatForward, bodyHeight, groundMask);
        float freeChest = FreeDistance(bodyCenter, flatForward, bodyHeight, groundMask);
        // The body falls toward the side with more room, onto its back on a tie; a probe that hits
        // nothing reports the full body height.
        Vector3 fallDirection = freeSpine >= freeChest ? -flatForward : flatForward;

        // Rotating 90° about up × fallDirection tips the head toward fallDirection; for a
        // fallDirection of forward, the axis is right.
        Vector3 fallAxis = Vector3.Cross(Vector3.up, fallDirection);
        t.rotation = Quaternion.AngleAxis(90f, fallAxis) * t.rotation;
        
        t.position = pivot;

        if (_rigidbody)
        {
            // The rigidbody pose is synced and its velocities zeroed, so physics starts from the
            // laid-down pose.
            _rigidbody.position = t.position;
            _rigidbody.rotation = t.rotation;
            _rigidbody.linearVelocity = Vector3.zero;
            _rigidbody.angularVelocity = Vector3.zero;
        }
    }

    private float GetBodyHeight()
    {
        if (!TryGetBodyBounds(out Bounds bounds))
        {
            // Fallback height when there is no solid collider; otherwise the height is at least
            // 0.5.
            return 1.5f;
        }
        return Mathf.Max(bounds.size.y, 0.5f);
    }

    private Vector3 GetBodyCenter()
    {
        // Without solid colliders the centre falls back to CenterTransform.
        return TryGetBodyBounds(out Bounds bounds) ? bounds.center : CenterTransform.position;
    }

    private bool TryGetBodyBounds(out Bounds bounds)
    {
        bool found = false;
        bounds = new Bounds(transform.position, Vector3.zero);

        // Inactive children are left out here, and triggers are skipped below.
        Collider[] colliders = GetComponentsInChildren<Collider>();
        foreach (Collider col in colliders)
        {
            if (col.isTrigger)
            {
                continue;
            }

            if (!found)
            {
                // The first solid collider seeds the bounds, so the root position is not forced
                // inside them.
                bounds = col.bounds;
                found = true;
            }
            else
            {
                bounds.Encapsulate(col.bounds);
            }
        }

        return found;
    }

    private static float FreeDistance(Vector3 origin, Vector3 dir, float maxDistance, int mask)
    {
        // Distance to the first non-trigger hit, or maxDistance when the way is clear.
        return Physics.Raycast(origin, dir, out RaycastHit hit, maxDistance, mask, QueryTriggerInteraction.Ignore)
            ? hit.distance
            : maxDistance;
    }

    private IEnumerator ScaleDown()
    {
        // Unity's vector equality is approximate, so the loop ends once the scale is close enough
        // to zero.
        while (transform.localScale != Vector3.zero)
        {
            // Each frame closes a share of deltaTime × 10 of the remaining scale, about 17% at 60
            // fps, so shrinking slows as the scale nears zero.
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, Time.deltaTime * 10);
            yield return null;
        }
        Destroy(gameObject);
        StopCoroutine(ScaleDownCoroutine);
    }
    
    [System.Serializable]
    public class BurnSaved
    {
        public bool Burned;
    }
}
