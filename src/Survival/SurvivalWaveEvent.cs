/*
 * Describes one wave event; IsFinalWave is false whenever TotalWaves is zero or less.
 */
namespace Survival
{
    public struct SurvivalWaveEvent
    {
        public SurvivalWaveEventType Type;
        public int Wave;
        public int TotalWaves;
        public int Count;

        public bool IsFinalWave => TotalWaves > 0 && Wave >= TotalWaves;
    }
}
