/*
 * Tracks a run's time, score, coins and waves as reactive properties, so observers can respond to
 * each change. It also derives display values from them. FinalScore is recomputed on every read
 * from the current Score and Time.
 */
using Characters;
using Extensions;
using UniRx;
using UnityEngine;

namespace Survival
{
    [System.Serializable]
    public class SurvivalModeStats
    {
        public ReactiveProperty<float> Time;
        public ReactiveProperty<int> Score;
        public ReactiveProperty<int> Coins;
        public ReactiveProperty<int> Waves;

        public string TimeFormatted => PPRHD_static_tools.FormatTime(Time.Value);
        public float FinalScore => CalculateFinalScore(Score.Value, Time.Value);

        // Итог на экране завершения, не реактивен.
        // Плюс 5% за каждую минуту выживания.
        public static float CalculateFinalScore(int score, float timeSeconds)
        {
            // Example: score 1000 after 600 s gives 1000 * (1 + 10 * 0.05) = 1500; at time 0 the
            // result equals the raw score.
            return score * (1f + (timeSeconds / 60f) * 0.05f);
        }

        public SurvivalModeStats(float time = 0, int score = 0, int coins = 0, int waves = 0)
        {
            Time = new ReactiveProperty<float>(time);
            Score = new ReactiveProperty<int>(score);
            Coins = new ReactiveProperty<int>(coins);
            Waves = new ReactiveProperty<int>(waves);
        }
    }
}
