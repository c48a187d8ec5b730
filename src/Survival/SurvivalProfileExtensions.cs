/*
 * Routes reads of a profile's survival records by mode type. Waves reads come from the profile's
 * WaveSurvivalRecords object, and every other type reads the profile's own classic fields. The two
 * tracks are kept apart, so a Waves run never shows up in classic lookups.
 */
using Progress;

namespace Survival
{
    // Чтение рекордов и последнего результата с разделением по типу Survival-режима:
    // Waves ведёт свою независимую дорожку, Classic — свою (поля IGameProfile).
    public static class SurvivalProfileExtensions
    {
        /// <summary>
        /// In Waves mode this returns null when the profile has no WaveSurvivalRecords yet, because
        /// the null-conditional stops the read.
        /// </summary>
        public static SurvivalModeResult GetBestSurvivalResult(this IGameProfile profile, SurvivalModeType type)
        {
            if (type == SurvivalModeType.Waves)
                return profile.WaveSurvivalRecords?.Best;

            return profile.BestSurvivalModeResult;
        }

        public static SurvivalModeResult GetLastSurvivalResult(this IGameProfile profile, SurvivalModeType type)
        {
            if (type == SurvivalModeType.Waves)
                return profile.WaveSurvivalRecords?.Last;

            return profile.LastSurvivalModeResult;
        }

        /// <summary>
        /// In Waves mode this and the flags getter never return null. A missing records object
        /// yields a fresh empty instance, which is not stored on the profile.
        /// </summary>
        public static SurvivalBestStats GetSurvivalPreviousBestStats(this IGameProfile profile, SurvivalModeType type)
        {
            if (type == SurvivalModeType.Waves)
                return profile.WaveSurvivalRecords?.PreviousBestStats ?? new SurvivalBestStats();

            return profile.SurvivalPreviousBestStats;
        }

        public static SurvivalRecordFlags GetLastSurvivalRecordFlags(this IGameProfile profile, SurvivalModeType type)
        {
            if (type == SurvivalModeType.Waves)
                return profile.WaveSurvivalRecords?.LastFlags ?? new SurvivalRecordFlags();

            return profile.LastSurvivalRecordFlags;
        }
    }
}
