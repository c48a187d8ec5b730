/*
 * Holds one serializable set of best survival-run results. Clone returns a new object with each
 * field copied, so callers can keep a snapshot that later edits to the original do not change.
 */
using System;

namespace Survival
{
    [Serializable]
    public class SurvivalBestStats
    {
        public bool HasAny;
        public int Coins;
        public float Time;
        public int Score;
        public float FinalScore;
        public int Waves;

        public SurvivalBestStats Clone() => new SurvivalBestStats
        {
            HasAny = HasAny,
            Coins = Coins,
            Time = Time,
            Score = Score,
            FinalScore = FinalScore,
            Waves = Waves
        };
    }
}
