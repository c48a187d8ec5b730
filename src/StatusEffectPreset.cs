/*
 * Asset whose values AddStatusEffect copies into a new effect: tag, mechanic, lifetime, tick
 * period and overlay, plus damage or a speed multiplier. SpreadTargetMask is the layer mask for
 * FireDeathBurstAndSpread.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "StatusEffectPreset_", menuName = "Scriptable Objects/Status_Effect_Preset")]
public class StatusEffectPreset : ScriptableObject
{
    /// <summary>
    /// It must equal MELDEVO_StatusEffectManager.FireTag ("fire") for fire blocking, one-HP damage
    /// on expiry and extinguishing to apply.
    /// </summary>
    public string statusEffectTag;

    /// <summary>
    /// DamageOverTime uses damage and SpeedMp uses speedMp, and the other value is ignored.
    /// </summary>
    public MELDEVO_StatusEffect.StatusEffectMechanic EffectMechanic;
    
    
    public bool CanOnlyBeOne = false;
    public bool EndAuto = false; //if false have destroy it manually
    public MELDEVO_StatusEffect.OverlayStyle OverlayStyle;
    
    [Header("Fire Spread")]
    [Tooltip("Поджигать соседей при контакте: вокруг носителя строится аура, радиус которой зависит от размера его коллайдера.")]
    public bool SpreadOnContact;
    [Tooltip("При гибели носителя поджечь всех в радиусе — НО только если его разорвало на куски (gib), а не когда просто падает труп.")]
    public bool SpreadOnGibDeath;



    public float damage = 1;
    public float speedMp = 1;

    public float TimeToExist = 10f;
    /// <summary>
    /// Multiplied into TimeToExist only when the carrier's health is player health.
    /// </summary>
    [Tooltip("Множитель TimeToExist, когда эффект висит на игроке. 0.5 = игрок горит в 2 раза меньше.")]
    public float PlayerTimeToExistMp = 1f;

    public bool ApplyEffectOnPeriod = false; // DOT
    public float ApplyEffectPeriod = 1f;

    [Tooltip("Доп. зазор (в метрах) к радиусу-ауре поверх размера коллайдера носителя.")]
    public float ContactSpreadGap = 0.3f;
    [Tooltip("Период (сек) попыток поджечь соседей по контакту. НЕ зависит от ApplyEffectOnPeriod — горящий объект спредит даже без тика урона (например, проп без health).")]
    public float ContactSpreadInterval = 0.5f;

    /// <summary>
    /// Passed in by callers as the radius for FireDeathBurstAndSpread, which applies it unchanged.
    /// </summary>
    [Tooltip("Базовый радиус поджига при gib-смерти; домножается на размер носителя.")]
    public float GibDeathSpreadRadius = 3f;

    /// <summary>
    /// The default ~0 covers every layer.
    /// </summary>
    [Tooltip("Слои-цели для распространения огня. Реально поджигаются только объекты со StatusEffectManager (враги/игрок/пропы).")]
    public LayerMask SpreadTargetMask = ~0;
}
