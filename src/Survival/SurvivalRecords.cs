using System.Collections.Generic;
using System.Linq;

namespace Survival
{
    [System.Serializable]
    public class SurvivalRecords
    {
        /// <summary>
        /// Only the three most recent results are kept.
        /// </summary>
        private const int MaxResults = 3;

        // Последние результаты, самый поздний — последний.
        public List<SurvivalModeResult> Results = new List<SurvivalModeResult>();

        // Лучшие значения каждой метрики по отдельности — они могут принадлежать
        // разным забегам.
        public SurvivalBestStats BestStats = new SurvivalBestStats();

        // Снимок рекордов до последнего результата.
        public SurvivalBestStats PreviousBestStats = new SurvivalBestStats();

        // Побитые последним результатом рекорды.
        public SurvivalRecordFlags LastFlags;

        public SurvivalModeResult Best;

        // Последний забег = самый поздний в списке (список дописывается
        // по порядку и режется с начала). null, если забегов не было.
        public SurvivalModeResult Last => Results.LastOrDefault();

        public void Add(SurvivalModeResult result)
        {
            // Trims before adding, so the list ends at most MaxResults long, even if a longer list
            // was loaded from a save.
            while (Results.Count >= MaxResults)
            {
                Results.RemoveAt(0);
            }

            Results.Add(result);

            // result must not be null, since it is dereferenced here. A null Best always gets
            // replaced.
            if (result.IsBetterThan(Best))
            {
                Best = result;
            }

            // Older saves can deserialize BestStats as null.
            if (BestStats == null) BestStats = new SurvivalBestStats();

            // The snapshot must be taken before the bests are updated below, or it would already
            // hold this run's values.
            PreviousBestStats = BestStats.Clone();

            var stats = result.Stats;
            // Strict comparison: matching a record does not flag it. A first run with all-zero
            // stats flags nothing.
            LastFlags = new SurvivalRecordFlags
            {
                Coins = stats.Coins.Value > BestStats.Coins,
                Time = stats.Time.Value > BestStats.Time,
                Score = stats.Score.Value > BestStats.Score,
                FinalScore = stats.FinalScore > BestStats.FinalScore,
                Waves = stats.Waves.Value > BestStats.Waves
            };

            // Set for every added run, even one that beat no record.
            BestStats.HasAny = true;

            // Each metric updates on its own, so the bests can come from different runs.
            if (LastFlags.Coins) BestStats.Coins = stats.Coins.Value;
            if (LastFlags.Time) BestStats.Time = stats.Time.Value;
            if (LastFlags.Score) BestStats.Score = stats.Score.Value;
            if (LastFlags.FinalScore) BestStats.FinalScore = stats.FinalScore;
            if (LastFlags.Waves) BestStats.Waves = stats.Waves.Value;
        }
    }
}
