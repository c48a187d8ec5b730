/*
 * Chooses survival level-up rewards, applies item rewards singly or in bulk, and checks whether a
 * reward still applies against an optional snapshot.
 */
using System.Collections.Generic;
using Configs;

namespace Items
{
    public interface IRewardsService
    {
        List<RewardConfig> GetSurvivalModeLevelUpRewards(int minCount);
        void ApplyRewards<T>(IEnumerable<T> items) where T : ItemConfig;
        void ApplyReward(ItemConfig item);
        bool IsActualReward(ItemConfig reward, GameSnapshot gameSnapshot = null);
    }
}
