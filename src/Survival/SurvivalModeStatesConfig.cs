/*
 * Holds survival state timing: only the preparation duration, default 1.
 */
namespace Survival
{
    [System.Serializable]
    public class SurvivalModeStatesConfig
    {
        public float PrepareTime = 1f;
    }
}
