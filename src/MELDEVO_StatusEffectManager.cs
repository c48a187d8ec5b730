/*
 * Holds the status effects of one carrier (player, AI or prop), builds them from presets, ticks
 * them every frame and removes them on expiry, extinguishing, fire blocking, death or destruction.
 * Start caches the carrier's components and subscribes to its death event and, for the player, to
 * the global gib event. AddStatusEffect runs a chain of gates before an effect is started and
 * listed. Update prunes nulls, counts down fire blocking, drops fire while blocked, then ticks
 * each effect, whose base class calls back into RemoveStatusEffect when its lifetime ends. On the
 * player, every addition and removal is mirrored to the overlay UI singleton.
 */
using System.Collections.Generic;
using System.Linq;
using AI.Agents;
using Gameplay;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

public class MELDEVO_StatusEffectManager : MonoBehaviour
{
    /// <summary>
    /// Effects are matched by tag, and FindStatusEffect returns the first match, so with
    /// CanOnlyBeOne false several effects can share one tag while lookups and removals reach only
    /// the first.
    /// </summary>
    public List<MELDEVO_StatusEffect> statusEffectList = new List<MELDEVO_StatusEffect>();

    public enum StatusEffectManagerType
    {
        None,
        Player,
        AI,
        Prop //static props dont react, only applied as effects and vfx
    }

    //the fire tag the hud/overlay/fireDot key off (MELDEVO_StatusEffectPreset_Fire)
    public const string FireTag = "fire";

    /// <summary>
    /// Cached in Start and null when the component is absent; a null myHealth switches center and
    /// collider lookups to the fallbacks below.
    /// </summary>
    PPRHD_Health_Base myHealth;
    PPRHD_player_locomotion_rb myPlayerLocomotionRb;
    AIAgent myAIAgent;
    Armor myArmor;
    //явный центр тела для пропа/чужого транcформа (в идеале ставить ObjectCenter)
    [Tooltip("Опционально: явный центр для VFX/эффектов, когда на объекте НЕТ health. Если пусто — берётся ObjectCenter, иначе геометрический центр коллайдеров, иначе сам transform.")]
    [SerializeField] Transform _centerOverride;

    /// <summary>
    /// Set on the first death event, so any later death event is ignored.
    /// </summary>
    bool _carrierDeathHandled;//забрали огонь на смерти — больше НЕ жечь (нельзя перезажечь)

    //fallback без PPRHD_Health_Base (неодушевлённые пропы): коллайдеры/центр кэшируем на Start
    System.Collections.Generic.List<Collider> _collidersFallback;
    Transform _centerFallback;

    /// <summary>
    /// Suppression blocks fire only while PPRHD_HazardSurface.IsPlayerInFire is false.
    /// </summary>
    public bool SuppressFire { get; set; }

    const int GibExtinguishBloodSplats = 3;

    /// <summary>
    /// Seconds of fire blocking left; Update lowers it by deltaTime, so it may end slightly below
    /// zero, which still counts as unblocked.
    /// </summary>
    float _fireBlockTime;

    //1HP игрок: огонь наносит урон только по истечении эффекта
    bool IsOneHpPlayer => myPlayerLocomotionRb != null
                                 && myPlayerLocomotionRb.CharacterType == Characters.CharacterType.Hp1;

    /// <summary>
    /// Example: _fireBlockTime 0, SuppressFire true and the player standing in fire gives false, so
    /// fire can still be applied.
    /// </summary>
    bool IsFireBlocked => _fireBlockTime > 0f || (SuppressFire && !PPRHD_HazardSurface.IsPlayerInFire);

    public void BlockFire(float duration)
    {
        // Max keeps the longer block: asking for 2 s while 5 s remain leaves 5 s. Any running fire
        // is removed at once, without the extinguish flag.
        _fireBlockTime = Mathf.Max(_fireBlockTime, duration);
        RemoveStatusEffect(FireTag);
    }

    public Transform CarrierCenter
    {
        get
        {
            // Health's own center wins; otherwise the fallback is resolved on first access and
            // cached.
            if (myHealth != null) return myHealth.CenterTransform;
            if (_centerFallback == null) _centerFallback = ResolveCenterFallback();
            return _centerFallback;
        }
    }

    /// <summary>
    /// For a carrier without health this is null until Start has filled the fallback list.
    /// </summary>
    public List<Collider> CarrierColliders => myHealth != null ? myHealth.MyColliders : _collidersFallback;

    //игрок (взрыв/трупы/ветка дампера за отсутствием триггера)
    public PPRHD_player_locomotion_rb PlayerLocomotion => myPlayerLocomotionRb;

    /// <summary>
    /// Tried in order: the inspector override, an ObjectCenter in the children, a new child at the
    /// combined bounds center of all colliders, and finally this transform.
    /// </summary>
    Transform ResolveCenterFallback()
    {
        if (_centerOverride != null) return _centerOverride;

        var objectCenter = GetComponentInChildren<ObjectCenter>();
        if (objectCenter != null) return objectCenter.transform;

        // Reuses the list cached in Start when it has entries; otherwise collects the colliders
        // now.
        var cols = _collidersFallback != null && _collidersFallback.Count > 0
            ? _collidersFallback
            : GetComponentsInChildren<Collider>().ToList();
        if (cols.Count > 0)
        {
            Bounds b = cols[0].bounds;
            for (int i = 1; i < cols.Count; i++) b.Encapsulate(cols[i].bounds);
            // The position is set in world space first, and SetParent with worldPositionStays true
            // keeps the child at the bounds center.
            var go = new GameObject("StatusEffectCenter") { transform = { position = b.center } };
            go.transform.SetParent(transform, true);
            return go.transform;
        }
        return transform;
    }

    void Start()
    {
        // Component lookups happen here, so members that read these fields act as if the carrier
        // had no health or locomotion until Start has run.
        myHealth = GetComponent<PPRHD_Health_Base>();
        TryGetComponent(out myPlayerLocomotionRb);
        TryGetComponent(out myAIAgent);
        TryGetComponent(out myArmor);

        //смерть носителя (DoDie) — статус-эффекты удаляются дальше по пути, не переживают смерть.
        if (myHealth != null)
            myHealth.OnDied.AddListener(HandleCarrierDied);
        else
            _collidersFallback = GetComponentsInChildren<Collider>().ToList();

        //gib-смерть врага/трупа — игрок может потерять горение
        if (myPlayerLocomotionRb != null)
            PPRHD_Entity_Health.OnGibbed += HandleGibbed;
    }

    private void OnDestroy()
    {
        if (myHealth != null)
            myHealth.OnDied.RemoveListener(HandleCarrierDied);

        // Removing a handler that was never added leaves a C# event unchanged, so this line needs
        // no player check.
        PPRHD_Entity_Health.OnGibbed -= HandleGibbed;

        //без осиротевших эффектов (VFX-дети, сфера тления на полу в огне) при смерти без shotorbody-пути
        for (int i = 0; i < statusEffectList.Count; i++)
            statusEffectList[i]?.StopStatusEffect();
        statusEffectList.Clear();
    }


    //забрать огонь у горящего объекта.
    //true = горение было и огонь забран, false = горения не было
    public bool TryExtinguishFire()
    {
        // Returns false while the player stands in fire or no fire is running, so nothing is taken
        // away.
        if (PPRHD_HazardSurface.IsPlayerInFire || !IsStatusEffectRunning(FireTag)) return false;

        // The extinguish flag marks the effect and is passed on to the overlay so it can tell this
        // apart from expiry.
        RemoveStatusEffect(FireTag, extinguish: true);
        return true;
    }


    //gib врага/трупа оружием Eraser гасит огонь на игроке
    void HandleGibbed(PPRHD_Entity_Health gibbed, PPRHD_Damage damage)
    {
        // Only gibs of AI or corpses caused by Eraser damage count; anything else leaves the
        // player's fire alone.
        if (gibbed is not PPRHD_AI_Health && gibbed is not PPRHD_Corpse) return;
        if (damage == null || damage.DamageType != PPRHD_damage_type.Eraser) return;

        if (TryExtinguishFire())
            Singleton<PPRHD_player_feedback>.Instance.DrawBloodOnScreen(GibExtinguishBloodSplats);
    }

    //смерть носителя: список очищается, затем каждый эффект сам решает (OnCarrierDied)
    void HandleCarrierDied(PPRHD_Damage damage)
    {
        if (_carrierDeathHandled) return;
        _carrierDeathHandled = true;

        // Clearing before the callbacks means a RemoveStatusEffect call made from OnCarrierDied
        // finds nothing, and the list is not changed while it is being iterated.
        MELDEVO_StatusEffect[] snapshot = statusEffectList.ToArray();
        statusEffectList.Clear();

        bool isPlayer = myHealth is PPRHD_Player_Health;
        foreach (MELDEVO_StatusEffect effect in snapshot)
        {
            if (effect == null) continue;
            effect.OnCarrierDied(damage);
            if (isPlayer)
                Singleton<PPRHD_UI_StatusEffectOverlay>.Instance.EnableGameObject(effect.myOverlayStyle, false);
        }
    }

    public bool IsStatusEffectRunning(string tag)
    {
        MELDEVO_StatusEffect effect = FindStatusEffect(tag);
        return effect != null && effect.IsRunning();
    }

    MELDEVO_StatusEffect FindStatusEffect(string tag)
    {
        for (int i = 0; i < statusEffectList.Count; i++)
        {
            if (statusEffectList[i] != null && statusEffectList[i].statusEffectTag == tag)
                return statusEffectList[i];
        }
        return null;
    }


    /// <summary>
    /// Gates in order: a dead carrier, blocked fire, damage-type immunity, then CanOnlyBeOne;
    /// failing any of them adds nothing.
    /// </summary>
    public void AddStatusEffect(StatusEffectPreset effectPreset)
    {
        //мёртвое тело не "горит"
        if (myHealth != null && myHealth.IsDead) return;

        //fire только через TryAgridSurface (команд), GrassFire и т.д. → один gatekeeper: IsFireBlocked
        if (effectPreset.statusEffectTag == FireTag && IsFireBlocked) return;

        MELDEVO_StatusEffect effect = null;


        switch (effectPreset.EffectMechanic)
        {
            case MELDEVO_StatusEffect.StatusEffectMechanic.DamageOverTime:
                // A prop without health passes a null health into the effect.
                effect = new StatusEffect_DOT(myHealth);

                //иммунитет к типу урона: огнезащита не поджигается,
                //броня, поглощающая тип урона, не даёт наложить эффект этого типа
                PPRHD_damage_type damageType = ((StatusEffect_DOT)effect).DamageType;
                // A carrier with fire protection is never given a fire DOT, and armor that
                // nullifies the type blocks DOTs of that type.
                if (myHealth != null && myHealth.DamageModifiers
                    && damageType == PPRHD_damage_type.Fire && myHealth.DamageModifiers.FireProtection)
                    return;
                if (myArmor != null && myArmor.NullifiesDamageType(damageType))
                    return;

                ((StatusEffect_DOT)effect).Damage = effectPreset.damage;
                ((StatusEffect_DOT)effect).DamageOnlyOnExpire =
                    effectPreset.statusEffectTag == FireTag && IsOneHpPlayer;
                break;

            case MELDEVO_StatusEffect.StatusEffectMechanic.SpeedMp:
                effect = new StatusEffect_SpeedMp();
                ((StatusEffect_SpeedMp)effect).SpeedMp = effectPreset.speedMp;

                break;
        }


        effect.SourcePreset = effectPreset;

        effect.statusEffectTag = effectPreset.statusEffectTag;
        effect.myOverlayStyle = effectPreset.OverlayStyle;

        effect.TimeToExist = effectPreset.TimeToExist;
        // Example: TimeToExist 10 with PlayerTimeToExistMp 0.5 lasts 5 s on the player; other
        // carriers keep 10 s.
        if (myHealth is PPRHD_Player_Health)
            effect.TimeToExist *= effectPreset.PlayerTimeToExistMp;

        effect.CanOnlyBeOne = effectPreset.CanOnlyBeOne;
        effect.EndAuto = effectPreset.EndAuto;

        effect.ApplyEffectOnPeriod = effectPreset.ApplyEffectOnPeriod;
        effect.ApplyEffectPeriod = effectPreset.ApplyEffectPeriod;

        // The check runs after the effect is built and matches any listed effect with this tag,
        // running or not.
        if (effect.CanOnlyBeOne && statusEffectList.Any(x => x.statusEffectTag == effectPreset.statusEffectTag))
            return;


        // myManager must be set before the first tick, because UpdateStatusEffect calls back into
        // it when the lifetime ends.
        effect.myManager = this;
        effect.StartStatusEffect();

        statusEffectList.Add(effect);

        if (myHealth is PPRHD_Player_Health)
            Singleton<PPRHD_UI_StatusEffectOverlay>.Instance.EnableGameObject(effectPreset.OverlayStyle, true);
    }

    //повторный огонь на горящем = перезапуск лайфтайма (а не игнор: CanOnlyBeOne не замораживает)
    public void AddOrRefreshStatusEffect(StatusEffectPreset effectPreset)
    {
        // A refresh only restarts the end timer and keeps the old effect's values; if the effect
        // has no end timer, nothing changes.
        MELDEVO_StatusEffect effect = FindStatusEffect(effectPreset.statusEffectTag);
        if (effect != null && effect.IsRunning())
        {
            effect.RestartLifetime();
            return;
        }
        AddStatusEffect(effectPreset);
    }

    //extinguish = эффект снимается вручную, а не истёк
    public void RemoveStatusEffect(string tag, bool extinguish = false)
    {
        // Only the first effect with this tag is stopped and removed.
        MELDEVO_StatusEffect effect = FindStatusEffect(tag);
        if (effect != null)
        {
            effect.IsExtinguished = extinguish;
            effect.StopStatusEffect();
            statusEffectList.Remove(effect);

            if (myHealth is PPRHD_Player_Health)
                Singleton<PPRHD_UI_StatusEffectOverlay>.Instance.EnableGameObject(effect.myOverlayStyle, false, extinguish);

        }
    }

    void Update()
    {
        // Null entries are dropped before the tick loop so it never calls into a missing effect.
        statusEffectList.RemoveAll(x => x == null);

        if (_fireBlockTime > 0f)
            _fireBlockTime -= Time.deltaTime;

        // While blocked, fire is removed every frame, counting as extinguished only when
        // SuppressFire caused the block.
        if (IsFireBlocked)
            RemoveStatusEffect(FireTag, extinguish: SuppressFire);

        for (int i = 0; i < statusEffectList.Count; i++)
            statusEffectList[i].UpdateStatusEffect();
    }
}
