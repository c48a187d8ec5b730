using UnityEngine;

namespace Survival.MapGen
{
    /// <summary>
    /// Группа объектов куска карты, относящаяся к апгрейду Upgrade.
    /// </summary>
    public class SurvivalPieceUpgradeGroup : MonoBehaviour
    {
        /// <summary>
        /// Plain reference set in the inspector; this component has no logic of its own.
        /// </summary>
        public SurvivalPieceUpgrade Upgrade;
    }
}
