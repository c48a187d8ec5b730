/*
 * Exposes the current difficulty both as a settable value and as a read-only reactive stream.
 */
using Difficulties;
using UniRx;

namespace Progress
{
    public interface IDifficultyProvider
    {
        IReadOnlyReactiveProperty<DifficultyType> CurrentDifficultyRx { get; }

        DifficultyType CurrentDifficulty { get; set; }
    }
}
