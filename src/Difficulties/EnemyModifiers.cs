/*
 * Holds the per-enemy multipliers a difficulty sets, plus per-enemy overrides that replace single
 * values. EnemyModifiers serializes the tuning multipliers, while DamageMp and DamageOverrideRatio
 * are NonSerialized and set at runtime. EnemyModifiersOverride.ApplyTo swaps in each enabled
 * override value, and Clamp then keeps the values in range.
 */
using System;
using UnityEngine;

namespace Difficulties
{
    [Serializable]
    public class EnemyModifiers
    {
        /// <summary>
        /// Floor that Clamp uses for AttackTempoMp and HealthMp, so those two stay strictly
        /// positive while the other multipliers may be clamped to exactly 0.
        /// </summary>
        private const float MIN_DIVIDER = 0.01f;

        public float MoveSpeedMp = 1f;

        [Tooltip("Анимации атак быстрее, таймеры атак и кулдауны способностей короче")]
        public float AttackTempoMp = 1f;

        [Tooltip("Только базовый шанс врага, бонусы от типа урона (пинок и т.п.) не меняются")]
        public float PainChanceMp = 1f;
        public float PainTimeMp = 1f;

        [Tooltip("Только прямые снаряды, навесные летят по углу броска")]
        public float ProjectileSpeedMp = 1f;
        [Tooltip("Применяется один раз при появлении врага")]
        public float HealthMp          = 1f;

        [Tooltip("Длительность таунта вместе с анимацией. 0 — таунт пропускается, враг сразу идёт в следующий стейт")]
        public float TauntTimeMp = 1f;

        /// <summary>
        /// Once Clamp has run, a negative value becomes 0, so only exactly 0 skips the taunt.
        /// </summary>
        public bool IsTauntSkipped => TauntTimeMp <= 0f;

        // applied at runtime
        [NonSerialized] public float DamageMp = 1f;
        [NonSerialized] public float DamageOverrideRatio = 1f;

        /// <summary>
        /// Copies the runtime-only fields as well, because serialization would not carry DamageMp
        /// or DamageOverrideRatio.
        /// </summary>
        public void CopyFrom(EnemyModifiers other)
        {
            MoveSpeedMp = other.MoveSpeedMp;
            AttackTempoMp = other.AttackTempoMp;
            PainChanceMp = other.PainChanceMp;
            PainTimeMp = other.PainTimeMp;
            ProjectileSpeedMp = other.ProjectileSpeedMp;
            HealthMp = other.HealthMp;
            TauntTimeMp = other.TauntTimeMp;
            DamageMp = other.DamageMp;
            DamageOverrideRatio = other.DamageOverrideRatio;
        }

        /// <summary>
        /// Every multiplier goes back to the neutral 1, including the runtime-only ones.
        /// </summary>
        public void Reset()
        {
            MoveSpeedMp = 1f;
            AttackTempoMp = 1f;
            PainChanceMp = 1f;
            PainTimeMp = 1f;
            ProjectileSpeedMp = 1f;
            HealthMp = 1f;
            TauntTimeMp = 1f;
            DamageMp = 1f;
            DamageOverrideRatio = 1f;
        }

        /// <summary>
        /// DamageOverrideRatio is left unclamped. For example, AttackTempoMp of -2 becomes 0.01,
        /// while MoveSpeedMp of -2 becomes 0.
        /// </summary>
        public void Clamp()
        {
            MoveSpeedMp = Mathf.Max(0f,           MoveSpeedMp);
            AttackTempoMp = Mathf.Max(MIN_DIVIDER, AttackTempoMp);
            PainChanceMp = Mathf.Max(0f,           PainChanceMp);
            PainTimeMp = Mathf.Max(0f,             PainTimeMp);
            ProjectileSpeedMp = Mathf.Max(0f,      ProjectileSpeedMp);
            HealthMp = Mathf.Max(MIN_DIVIDER,      HealthMp);
            TauntTimeMp = Mathf.Max(0f,            TauntTimeMp);
            DamageMp = Mathf.Max(0f,               DamageMp);
        }
    }

    [Serializable]
    public class ModifierOverride
    {
        public bool  Enabled;
        public float Value = 1f;


        /// <summary>
        /// An enabled override replaces the value instead of scaling it: with Value 2, a
        /// difficulty's 1.5 becomes 2, not 3.
        /// </summary>
        public float Apply(float value) => !Enabled ? value : Value;
    }

    [Serializable]
    public class EnemyModifiersOverride
    {
        [EncounterManager.EnemyTypePicker(48f)]
        public PPRHD_EnemyType Enemy = PPRHD_EnemyType.Empty;

        [Tooltip("Множитель урона этого врага вместо Enemy Damage Mp сложности")]
        public ModifierOverride DamageMp = new();
        public ModifierOverride MoveSpeedMp         = new();
        public ModifierOverride AttackTempoMp       = new();
        public ModifierOverride PainChanceMp        = new();
        public ModifierOverride PainTimeMp          = new();
        public ModifierOverride ProjectileSpeedMp   = new();
        public ModifierOverride HealthMp            = new();
        public ModifierOverride TauntTimeMp         = new();

        /// <summary>
        /// Each field is handled on its own and is not clamped, so an enabled HealthMp override of
        /// 0 stays 0 until Clamp runs. DamageOverrideRatio is never touched.
        /// </summary>
        public void ApplyTo(EnemyModifiers modifiers)
        {
            modifiers.DamageMp = DamageMp.Apply(modifiers.DamageMp);
            modifiers.MoveSpeedMp = MoveSpeedMp.Apply(modifiers.MoveSpeedMp);
            modifiers.AttackTempoMp = AttackTempoMp.Apply(modifiers.AttackTempoMp);
            modifiers.PainChanceMp = PainChanceMp.Apply(modifiers.PainChanceMp);
            modifiers.PainTimeMp = PainTimeMp.Apply(modifiers.PainTimeMp);
            modifiers.ProjectileSpeedMp = ProjectileSpeedMp.Apply(modifiers.ProjectileSpeedMp);
            modifiers.HealthMp = HealthMp.Apply(modifiers.HealthMp);
            modifiers.TauntTimeMp = TauntTimeMp.Apply(modifiers.TauntTimeMp);
        }
    }
}
