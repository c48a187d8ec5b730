using Characters;

namespace Survival
{
    [System.Serializable]
    public class SurvivalModeResult
    {
        public SurvivalModeStats Stats = new SurvivalModeStats();
        public Character Character;
        public SurvivalModeType Type;
        public bool Victory;

        // Значение медали: макс. волна (Waves) / финальный счёт (Classic).
        public float MedalValue => Type == SurvivalModeType.Waves ? Stats.Waves.Value : Stats.FinalScore;

        // Лучше = волны (Waves) / по финальному счёту (Classic).
        public bool IsBetterThan(SurvivalModeResult other)
        {
            // A missing result, or one without a Character, always loses, so the first real result
            // replaces an empty best.
            if (other == null || other.Character == null) return true;

            // The comparison rule comes from this result's Type, not from other's.
            if (Type == SurvivalModeType.Waves)
            {
                // Волны — главное; при равном числе волн решают очки.
                if (Stats.Waves.Value != other.Stats.Waves.Value)
                    return Stats.Waves.Value > other.Stats.Waves.Value;
                // Equal waves and equal score return false, so the earlier best is kept.
                return Stats.Score.Value > other.Stats.Score.Value;
            }

            // A tie returns false here too; the earlier result stays best.
            return Stats.FinalScore > other.Stats.FinalScore;
        }
    }
}
