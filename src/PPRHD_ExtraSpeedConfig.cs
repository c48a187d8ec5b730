/*
 * Stores tuning values for the player's extra speed as a ScriptableObject asset. They cover decay
 * rates, boosts per source (explosions, landing on an enemy's head, knockback, ramp slides), ramp
 * launch behaviour and a debug flag. The only logic here maps an explosion scale to its boost.
 */
using UnityEngine;

/// <summary>
/// Adds the asset to the editor's Create menu under the given path, with a default file name.
/// </summary>
[CreateAssetMenu(fileName = "PPRHD_ExtraSpeedConfig", menuName = "DALDELOR/PPRHD_ExtraSpeedConfig")]
public class PPRHD_ExtraSpeedConfig : ScriptableObject
{
    [Tooltip("общий множитель силы сколько скорости даёт 1 единица входного ускорения от доп силы 1 норма 2 вдвое сильнее 0.5 вдвое слабее")]
    public float SpeedMultiplier = 1f;

    [Tooltip("базовая скорость затухания доп скорости на земле без слайда единиц в секунду больше быстрее гаснет")]
    public float DecayGround = 5f;
    [Tooltip("скорость затухания доп скорости в воздухе и в слайде единиц в секунду по умолчанию в 5 раз медленнее чем на земле")]
    public float DecayAir = 1f;
    [Tooltip("общий множитель оттока умножает затухание и на земле и в воздухе одинаково больше быстрее гаснет")]
    public float DecayMultiplier = 1f;

    /// <summary>
    /// With the defaults, the boost rises from 3 to 5, 8 and 12 as the explosion grows from
    /// super_small to big.
    /// </summary>
    [Header("Буст от взрывов по размеру")]

    [Tooltip("доп скорость от очень маленького взрыва 0 отключить")]
    public float ExplosionExtraSpeedSuperSmall = 3f;
    [Tooltip("доп скорость от маленького взрыва 0 отключить")]
    public float ExplosionExtraSpeedSmall = 5f;
    [Tooltip("доп скорость от среднего взрыва 0 отключить")]
    public float ExplosionExtraSpeedMedium = 8f;
    [Tooltip("доп скорость от большого взрыва 0 отключить")]
    public float ExplosionExtraSpeedBig = 12f;

    [Header("Прочие источники")]

    [Tooltip("доп скорость при прыжке на голову врага 0 отключить")]
    public float JumpOnHeadExtraSpeed = 3f;
    /// <summary>
    /// This value scales with force: at the default 0.5, a horizontal knockback force of 10 would
    /// give 5 extra speed.
    /// </summary>
    [Tooltip("доп скорость за единицу горизонтальной силы отброса при каждом отбросе игрока 0 отключить")]
    public float KnockbackExtraSpeedPerForce = 0.5f;
    [Tooltip("затухание доп скорости от отброса ловушек PPRHD_DamageOnCollision на земле единиц в секунду в воздухе и слайде тает как DecayAir")]
    public float HazardKnockbackDecayGround = 20f;

    [Header("Слайд вниз по рампе")]

    [Tooltip("макс доп скорость при слайде вниз по самой крутой рампе масштабируется крутизной спуска 0 отключить")]
    public float SlideDownExtraSpeedTarget = 10f;
    [Tooltip("скорость набора доп скорости при слайде вниз единиц в секунду больше быстрее разгон")]
    public float SlideDownExtraSpeedAccel = 8f;

    [Header("Слайд вверх по рампе")]

    [Tooltip("макс доп скорость при слайде вверх масштабируется крутизной обычно меньше чем на спуске 0 отключить")]
    public float SlideUpExtraSpeedTarget = 4f;
    [Tooltip("скорость набора доп скорости при слайде вверх единиц в секунду")]
    public float SlideUpExtraSpeedAccel = 8f;
    /// <summary>
    /// The climb boost gains at the accel rate only for this long: at the defaults, 8 per second
    /// for 1.5 s, which allows up to 12 before the 4 cap applies.
    /// </summary>
    [Tooltip("сколько секунд от начала подъёма идёт разгон потом перестаёт наращиваться")]
    public float SlideUpExtraSpeedDuration = 1.5f;

    [Header("Вылет с рампы вверх")]

    [Tooltip("множитель скорости в момент вылета с рампы вверх 1 чистая баллистика без буста больше 1 сильнее закидывает по направлению рампы")]
    public float SlideLaunchBoost = 1.2f;
    [Tooltip("сколько скорости вылета защищать от клампа через доп скорость 0 не добавлять доп скорость но кламп будет тормозить вылет в полёте 1 защитить полностью")]
    public float SlideLaunchKeepSpeed = 1f;

    [Header("Дебаг")]

    [Tooltip("показывать текущую доп скорость по центру экрана через unity gui")]
    public bool DebugDraw = true;

    /// <summary>
    /// Chooses which of the four explosion fields to return based on scale, and reads the field
    /// when called, so edits to the asset take effect straight away.
    /// </summary>
    public float GetExplosionExtraSpeed(PPRHD_Explosion.PPRHD_ExplosionScale scale)
    {
        switch (scale)
        {
            case PPRHD_Explosion.PPRHD_ExplosionScale.super_small: return ExplosionExtraSpeedSuperSmall;
            case PPRHD_Explosion.PPRHD_ExplosionScale.small: return ExplosionExtraSpeedSmall;
            case PPRHD_Explosion.PPRHD_ExplosionScale.medium: return ExplosionExtraSpeedMedium;
            case PPRHD_Explosion.PPRHD_ExplosionScale.big: return ExplosionExtraSpeedBig;
            default:
                // Any scale value without its own case, such as an out-of-range cast, falls back
                // to the medium boost.
                return ExplosionExtraSpeedMedium;
        }
    }
}
