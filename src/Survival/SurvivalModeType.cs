namespace Survival
{
    /// <summary>
    /// WavesEnabled is static readonly, so it is fixed once the class loads and cannot be toggled
    /// at runtime.
    /// </summary>
    public static class SurvivalModeTypeExtensions
    {
        // Статическая блокировка: меняется одним значением. Отключено => Waves возвращается
        // в Classic.
        public static readonly bool WavesEnabled = true;

        /// <summary>
        /// Classic is always enabled; only Waves depends on WavesEnabled.
        /// </summary>
        public static bool IsEnabled(this SurvivalModeType type)
            => type != SurvivalModeType.Waves || WavesEnabled;

        // Тип, с которым реально играем: Waves без WavesEnabled → Classic.
        public static SurvivalModeType OrEnabled(this SurvivalModeType type)
            => type.IsEnabled() ? type : SurvivalModeType.Classic;

        // Ключ локализации подписи главного показателя.
        // Classic → "final score", Waves → "waves".
        public static string GetValueLabelToken(this SurvivalModeType type)
            => type == SurvivalModeType.Waves ? "survival_waves" : "final_score";
    }
}
