using DALDELOR.Scripts.ToolsEngine;
using FMODUnity;
using UnityEngine;

namespace Gameplay
{
    /// <summary>
    /// Count is the size of the timer arrays in PlayerBuffs, so it must be greater than every
    /// PlayerBuffType value used. Slot 0 is never treated as a buff.
    /// </summary>
    public static class PlayerBuffTypeExtensions
    {
        public const int Count = 5;

        public static PlayerBuffType ToBuff(this PPRHD_ItemPickupType pickup)
        {
            switch (pickup)
            {
                case PPRHD_ItemPickupType.buff_damage:         return PlayerBuffType.Damage;
                case PPRHD_ItemPickupType.buff_fire_rate:      return PlayerBuffType.FireRate;
                case PPRHD_ItemPickupType.buff_akimbo:         return PlayerBuffType.Akimbo;
                case PPRHD_ItemPickupType.buff_invulnerability:return PlayerBuffType.Invulnerability;
                default:                                       return PlayerBuffType.None;
            }
        }

        public static PPRHD_ItemPickupType ToPickup(this PlayerBuffType buff)
        {
            switch (buff)
            {
                case PlayerBuffType.Damage:         return PPRHD_ItemPickupType.buff_damage;
                case PlayerBuffType.FireRate:       return PPRHD_ItemPickupType.buff_fire_rate;
                case PlayerBuffType.Akimbo:         return PPRHD_ItemPickupType.buff_akimbo;
                case PlayerBuffType.Invulnerability:return PPRHD_ItemPickupType.buff_invulnerability;
                default:                            return PPRHD_ItemPickupType.None;
            }
        }
    }

    /// <summary>
    /// Бафы игрока на время от пикапов PPRHD_ItemPickupType.buff_*. Компонент на игроке.
    /// Подбор: звук + цветная вспышка экрана + баф на Duration секунд из PlayerBuffsConfig.
    /// Повторный подбор, пока баф действует, снова ставит полное время. Конец — звук EndSound.
    /// Эффекты читаются через DamageMultiplier, FireRateMultiplier, AkimboAll и Invulnerable;
    /// неуязвимость дополнительно блокирует огонь через StatusEffectManager. HUD иконок — PlayerBuffsHUD.
    /// Глобальный текущий экземпляр: PlayerBuffs.Current.
    /// </summary>
    public class PlayerBuffs : MonoBehaviour
    {
        public static PlayerBuffs Current { get; private set; }

        /// <summary>Множитель урона от оружия. 1 — без бафа.</summary>
        public static float DamageMultiplier { get; private set; } = 1f;
        /// <summary>Множитель частоты выстрелов. 1 — без бафа. 2 — в два раза больше выстрелов в секунду.</summary>
        public static float FireRateMultiplier { get; private set; } = 1f;
        /// <summary>Баф akimbo: любое взятое оружие автоматически akimbo, если умеет.</summary>
        public static bool AkimboAll { get; private set; }
        /// <summary>Баф неуязвимости.</summary>
        public static bool Invulnerable { get; private set; }

        public static PlayerBuffs Of(GameObject player)
        {
            return player.TryGetComponent<PlayerBuffs>(out var buffs) ? buffs : player.AddComponent<PlayerBuffs>();
        }

        public bool IsActive(PlayerBuffType type) => Remaining(type) > 0f;

        public float Remaining(PlayerBuffType type)
        {
            var index = (int)type;
            // Index 0 and out-of-range values read as 0, so such types are always inactive.
            return index > 0 && index < _remaining.Length ? _remaining[index] : 0f;
        }

        /// <summary>Полное время действия бафа (как в конфиге), нужно HUD'у для прогресса.</summary>
        public float Duration(PlayerBuffType type)
        {
            var index = (int)type;
            return index > 0 && index < _duration.Length ? _duration[index] : 0f;
        }

        private void Awake()
        {
            // The statics are reset here so multipliers left by an earlier player never carry over
            // to this one.
            Current = this;
            ResetStatics();
        }

        // HUD бафов создаётся, когда игрок уже в сцене
        private void Start()
        {
            PlayerBuffsHUD.Ensure();
        }

        private void OnDestroy()
        {
            // Only the current instance clears the statics. An older one destroyed after a newer
            // one woke must leave the newer values alone.
            if (Current != this)
                return;

            Current = null;
            ResetStatics();
        }

        private static void ResetStatics()
        {
            DamageMultiplier = 1f;
            FireRateMultiplier = 1f;
            AkimboAll = false;
            Invulnerable = false;
        }

        public void Apply(PlayerBuffType type)
        {
            var buff = PlayerBuffsConfig.For(type);
            // A missing entry or a non-positive duration changes nothing: no sound, no flash and
            // no timer.
            if (buff == null || buff.Duration <= 0f)
            {
                Debug.LogWarning($"no {type} buff in PlayerBuffsConfig");
                return;
            }

            // There is no range check here, so (int)type must be below
            // PlayerBuffTypeExtensions.Count.
            var index = (int)type;
            var wasActive = _remaining[index] > 0f;
            // A repeat pickup resets to the full time instead of adding to it. Example: 3 s left
            // and Duration 30 gives 30, not 33.
            _remaining[index] = buff.Duration;
            _duration[index] = buff.Duration;

            var config = PlayerBuffsConfig.Instance;
            // config is non-null here because For already found a buff in it.
            GameSounds.Instance.PlayOneShot(config.PickupSound);
            PPRHD_player_feedback.Instance.flash_screen(buff.Color, 1f, config.PickupFlashAlpha);

            // неуязвимость блокирует огонь на всё время бафа
            if (type == PlayerBuffType.Invulnerability)
            {
                var locomotion = PPRHD_player_locomotion_rb.Instance;
                if (locomotion != null && locomotion.StatusEffectManager != null)
                    locomotion.StatusEffectManager.BlockFire(buff.Duration);
            }

            // Statics are refreshed only when the buff starts. A repeat pickup only resets the
            // timers.
            if (!wasActive)
                Refresh(type, true);
        }

        private void Update()
        {
            // Scaled time, so buff timers stop while the game is paused.
            var delta = Time.deltaTime;
            for (var i = 1; i < _remaining.Length; i++)
            {
                if (_remaining[i] <= 0f)
                    continue;

                _remaining[i] -= delta;
                // Fires once per expiry, because the slot is then 0 or below and the check above
                // skips it.
                if (_remaining[i] <= 0f)
                    End((PlayerBuffType)i, true);
            }
        }

        private void End(PlayerBuffType type, bool feedback)
        {
            var index = (int)type;
            // Zeroed before Refresh so that IsActive reads false and the effect switches off.
            _remaining[index] = 0f;
            Refresh(type, feedback);

            if (feedback)
            {
                var sound = PlayerBuffsConfig.Instance != null ? PlayerBuffsConfig.Instance.EndSound : null;
                if (!string.IsNullOrEmpty(sound))
                    GameSounds.Instance.PlayOneShot(sound);
            }
        }

        /// <summary>
        /// Сбросить все бафы без звука: множители, вечный akimbo, неуязвимость и таймеры HUD.
        /// </summary>
        public void Clear()
        {
            // Ends with feedback off: no end sound, and akimbo on the guns in hand is not
            // refreshed.
            for (var i = 1; i < _remaining.Length; i++)
            {
                if (_remaining[i] > 0f)
                    End((PlayerBuffType)i, false);
            }
        }

        // refreshGuns — сразу обновить akimbo у оружия в руках
        private void Refresh(PlayerBuffType type, bool refreshGuns)
        {
            switch (type)
            {
                case PlayerBuffType.Damage:
                    // A missing entry gives 1. Negative values are clamped to 0.
                    DamageMultiplier = IsActive(type) ? Mathf.Max(0f, PlayerBuffsConfig.For(type)?.Value ?? 1f) : 1f;
                    break;

                case PlayerBuffType.FireRate:
                    // The 0.01 floor keeps the multiplier above zero even if Value is set to 0 or
                    // less.
                    FireRateMultiplier = IsActive(type) ? Mathf.Max(0.01f, PlayerBuffsConfig.For(type)?.Value ?? 1f) : 1f;
                    break;

                case PlayerBuffType.Akimbo:
                    AkimboAll = IsActive(type);
                    if (refreshGuns && PPRHD_player_weapon_manager.Instance != null)
                        PPRHD_player_weapon_manager.Instance.RefreshDoubleBarrelInHands();
                    break;

                case PlayerBuffType.Invulnerability:
                    Invulnerable = IsActive(type);
                    break;
            }
        }

        // кулдаун между звуками ударов, которые съела неуязвимость
        private const float BlockedHitFeedbackGap = 0.1f;

        /// <summary>
        /// Удар, который съел баф неуязвимости: звук в точке попадания (или в center, если её нет).
        /// </summary>
        public void OnHitBlocked(PPRHD_Damage damage, Vector3 center)
        {
            // Fire damage and hits marked NoFeedback never play the blocked sound.
            if (damage.DamageType == PPRHD_damage_type.Fire || damage.NoFeedback)
                return;

            // At most one sound every 0.1 s. Hits at 0.00, 0.05 and 0.12 play at 0.00 and 0.12.
            if (Time.time - _lastBlockedHitFeedback < BlockedHitFeedbackGap)
                return;

            _lastBlockedHitFeedback = Time.time;

            // A zero vector means there is no hit point. A real hit at the world origin also falls
            // back to center.
            var position = damage.HitPosition == default ? center : damage.HitPosition;
            var sound = PlayerBuffsConfig.Instance != null ? PlayerBuffsConfig.Instance.BlockedHitSound : null;
            if (!string.IsNullOrEmpty(sound))
                GameSounds.Instance.PlayOneShot(sound, position);
        }

        private readonly float[] _remaining = new float[PlayerBuffTypeExtensions.Count];
        private readonly float[] _duration = new float[PlayerBuffTypeExtensions.Count];
        /// <summary>
        /// Negative infinity makes the very first blocked hit always play.
        /// </summary>
        private float _lastBlockedHitFeedback = float.NegativeInfinity;
    }
}
