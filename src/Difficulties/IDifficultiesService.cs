/*
 * Extends the difficulty provider with the available difficulties and per-type or current
 * Difficulty configs.
 */
using System.Collections.Generic;
using Progress;

namespace Difficulties
{
    public interface IDifficultiesService : IDifficultyProvider
    {
        IEnumerable<DifficultyType> AvailableDifficulties { get; }
        Configs.Difficulty CurrentDifficultyConfig { get; }
        Configs.Difficulty GetConfig(DifficultyType type);
    }
}
