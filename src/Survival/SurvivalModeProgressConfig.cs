/*
 * Configures survival level progression as an animation curve, plus which resource and pickup
 * count as experience. MinLevel and MaxLevel are read from ProgressCurve and rounded to whole
 * numbers.
 */
using Extensions;
using UnityEngine;

namespace Survival
{
    [System.Serializable]
    public class SurvivalModeProgressConfig
    {
        public int MinLevel => ProgressCurve.GetMinTime().RoundToInt();
        public int MaxLevel => ProgressCurve.GetMaxTime().RoundToInt();

        public PPRHD_ResourceType ExperienceResource = PPRHD_ResourceType.coins;
        public PPRHD_ItemPickupType ExperienceResourcePickup = PPRHD_ItemPickupType.coin;

        /// <summary>
        /// The default curve runs linearly from key time 1 (value 0) to key time 100 (value 100).
        /// </summary>
        public AnimationCurve ProgressCurve = AnimationCurve.Linear(1, 0, 100, 100);
    }
}
